/*
 * Holds the side-menu state for mapping and drawing feature selection. Prepare takes the lists of
 * selectable mapping and drawing image types from the config. The select commands toggle the
 * chosen feature type or eraser and clear the Selected flags on the others, including every item
 * in the other list. Undo and redo are sent out as messages, and undo/redo availability comes back
 * as a MappingUndoRedoStatusMessage. Subscriptions are made when the view appears, dropped when it
 * disappears, and each handler is run on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Util;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{

	/// <summary>
	/// Both lists default to empty, so a config built without them produces empty menus rather than
	/// null lists.
	/// </summary>
	public class ImageMenuMappingViewModelConfig
	{
		public List<SelectableMappingImageTypeViewModel> MappingImageTypes { get; set; } = new List<SelectableMappingImageTypeViewModel>();
		public List<SelectableDrawingImageTypeViewModel> DrawingImageTypes { get; set; } = new List<SelectableDrawingImageTypeViewModel>();
	}

	public class ImageMenuMappingViewModel : MvxNavigationViewModel<ImageMenuMappingViewModelConfig>
    {

		public string Username => _profileService?.GlobalSettings?.ActiveUsername ?? "";

        public List<SelectableMappingImageTypeViewModel> MappingImageTypes { get; set; }
        public List<SelectableDrawingImageTypeViewModel> DrawingImageTypes { get; set; }

        public bool CanUndo
        {
            get => _CanUndo;
            private set
            {
                SetProperty(ref _CanUndo, value);
            }
        }
        private bool _CanUndo;

        public bool CanRedo
        {
            get => _CanRedo;
            private set
            {
                SetProperty(ref _CanRedo, value);
            }
        }
        private bool _CanRedo;

        /// <summary>
        /// This value is computed and has no setter, so OnMappingUndoRedoStatus raises its change
        /// explicitly.
        /// </summary>
        public bool CanUndoRedo
        {
            get => CanUndo || CanRedo;
        }

        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }

        public IMvxCommand<Guid> SelectMappingFeatureCommand { get; }
        public IMvxCommand<SelectableMappingImageTypeViewModel> SelectMappingEraserCommand { get; }
        public IMvxCommand<SelectableMappingImageTypeViewModel> ClearMappingCommand { get; }

        public IMvxCommand<Guid> SelectDrawingFeatureCommand { get; }


        private readonly IProfileService _profileService;
		private readonly IEventService _eventService;
        /// <summary>
        /// Prevents duplicate subscriptions if ViewAppeared runs again before ViewDisappearing has
        /// been called.
        /// </summary>
        private bool _eventsRegistered;

        public ImageMenuMappingViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService,
                                                IProfileService profileService,
											    IEventService eventService) : base(logProvider, navigationService)
		{
			_profileService = profileService;
			_eventService = eventService;

			UndoCommand = new MvxCommand(async () => 
			{
				await Undo();
            });
            RedoCommand = new MvxCommand(async () => 
			{
				await Redo();
            });

			SelectMappingFeatureCommand = new MvxCommand<Guid>((id) => 
			{
                SelectMappingFeature(id);
            });
            SelectMappingEraserCommand = new MvxCommand<SelectableMappingImageTypeViewModel>(SelectEraser);
            ClearMappingCommand = new MvxCommand<SelectableMappingImageTypeViewModel>(ClearMapping);

			SelectDrawingFeatureCommand = new MvxCommand<Guid>((id) =>
			{
                SelectDrawingFeature(id);
            });
		}

		public override async Task Initialize()
		{
			await base.Initialize();
		}

		public override void Prepare(ImageMenuMappingViewModelConfig config)
		{
			// A null config or a null list becomes an empty list, which the select methods rely on
			// when they iterate both lists.
			MappingImageTypes = config?.MappingImageTypes ?? new List<SelectableMappingImageTypeViewModel>();
			DrawingImageTypes = config?.DrawingImageTypes ?? new List<SelectableDrawingImageTypeViewModel>();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

            // Register events
            if (_eventsRegistered == false)
            {
				// Handlers are marshalled to the main thread because they update bound properties.
				_eventService.Subscribe<MappingUndoRedoStatusMessage>(this, (msg) =>
				{
					InvokeOnMainThread(() =>
					{
						OnMappingUndoRedoStatus(msg);
					});
				});
				_eventService.Subscribe<MappingImageTypeMessage>(this, (msg) =>
				{
					InvokeOnMainThread(() =>
					{
						OnMappingImageTypeMessage(msg);
					});
				});
				_eventService.Subscribe<DrawingImageTypeMessage>(this, (msg) =>
				{
					InvokeOnMainThread(() =>
					{
						OnDrawingImageTypeMessage(msg);
					});
				});
				_eventsRegistered = true;
			}
		}

        public override void ViewDisappearing()
        {
            // Clears the flag after unsubscribing, so the next ViewAppeared registers the handlers
            // again.
            _eventService.Unsubscribe(this);
            _eventsRegistered = false;

            base.ViewDisappearing();
        }

        private async Task Undo()
        {
            await _eventService.PublishAsync<MappingUndoMessage>(new MappingUndoMessage());
        }

        private async Task Redo()
        {
            await _eventService.PublishAsync<MappingRedoMessage>(new MappingRedoMessage());
        }

        private void SelectEraser(SelectableMappingImageTypeViewModel obj)
        {
            // Guid.Empty as the feature id, together with the image type's Id, routes
            // SelectMappingFeature into its eraser branch.
            SelectMappingFeature(Guid.Empty, obj.Id);
        }

        private void ClearMapping(SelectableMappingImageTypeViewModel obj)
        {
            // Publishes a message carrying the chosen image type, then hides the menu the same way
            // the select methods do.
            _eventService.PublishAsync<ClearMappingImageTypeMessage>(new ClearMappingImageTypeMessage(obj));

			MasterDetailHelper.HideMasterDetailMenuIfNeeded();
        }

        /// <summary>
        /// With a feature id, every eraser and every non-matching feature is cleared and the match
        /// is toggled. With Guid.Empty plus a mappingImageType, the eraser of that type becomes the
        /// target. For example, calling SelectEraser(A) while A's eraser is selected flips it back
        /// to false.
        /// </summary>
        private void SelectMappingFeature(Guid id, Guid? mappingImageType = null)
        {
			// Drawing selections are cleared first, so picking a mapping feature or eraser
			// deselects every drawing feature.
			foreach (var sdItx in DrawingImageTypes)
			{
				foreach (var dIt in sdItx.FeatureTypes)
				{
					dIt.Selected = false;
				}
			}

			SelectableMappingFeatureTypeViewModel targetFeatureType = null;

			foreach (var vm in MappingImageTypes)
			{
				if (id.IsEmpty() && mappingImageType != null)
				{
					if (mappingImageType.Value.Equals(vm.Id))
					{
						targetFeatureType = vm.EraseType;
					}
					else
					{
						vm.EraseType.Selected = false;
					}
				}
				else
				{
					vm.EraseType.Selected = false;
				}

				foreach (var ft in vm.FeatureTypes)
				{
					if (ft.Id == id)
					{
						targetFeatureType = ft;
					}
					else
					{
						ft.Selected = false;
					}
				}
			}

			if (targetFeatureType != null)
			{
				// The target is toggled rather than set, so choosing the selected item again
				// deselects it. An id that matches nothing leaves everything cleared.
				targetFeatureType.Selected = !targetFeatureType.Selected;
			}

			MasterDetailHelper.HideMasterDetailMenuIfNeeded();
		}

        private void SelectDrawingFeature(Guid id)
        {
			// The mirror of SelectMappingFeature: all mapping erasers and features are cleared
			// before the drawing target is toggled.
			foreach (var smItx in MappingImageTypes)
			{
				smItx.EraseType.Selected = false;

				foreach (var mIt in smItx.FeatureTypes)
				{
					mIt.Selected = false;
				}
			}

			SelectableDrawingFeatureTypeViewModel targetFeatureType = null;

			foreach (var vm in DrawingImageTypes)
			{
				foreach (var ft in vm.FeatureTypes)
				{
					if (ft.Id == id)
					{
						targetFeatureType = ft;
					}
					else
					{
						ft.Selected = false;
					}
				}
			}

			if (targetFeatureType != null)
			{
				targetFeatureType.Selected = !targetFeatureType.Selected;
			}

			MasterDetailHelper.HideMasterDetailMenuIfNeeded();
		}

		private void OnMappingUndoRedoStatus(MappingUndoRedoStatusMessage msg)
		{
			// Both flags are set before CanUndoRedo is raised, so it is computed from the new
			// pair.
			CanUndo = msg.CanUndo;
			CanRedo = msg.CanRedo;

			RaisePropertyChanged(() => CanUndoRedo);
		}

		private void OnMappingImageTypeMessage(MappingImageTypeMessage msg)
		{
			if (msg?.MappingImageType?.Selected == true)
			{
				foreach (var vm in DrawingImageTypes)
				{
				}
			}
		}

		private void OnDrawingImageTypeMessage(DrawingImageTypeMessage msg)
		{
			if (msg?.DrawingImageType?.Selected == true)
			{
				foreach (var vm in MappingImageTypes)
				{
				}
			}
		}

	}

}
