using System;
using Pribevel.Store.Models;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Holds the selected survey station, or manually entered station values when none is selected.
    /// </summary>
    public class SelectedSurveyStationService : ISelectedSurveyStationService
    {

        /// <summary>
        /// While this is set, every property reads through to it and every setter throws, so the
        /// manual fields below are only read back after it is cleared to null.
        /// </summary>
        private LocalSurveyStationModel _SelectedSurveyStation = null;

        private Guid _Id = Guid.Empty;
        private Guid _WorkspaceId = Guid.Empty;
        private string _Name = null;
        private string _Category = null;
        private double _X;
        private double _Y;
        private double _Z;
        private double _Height;
        private LocalSurveyStationModel.CenterLineSide _CenterLine;
        private double _CenterOffset;

        public LocalSurveyStationModel SelectedSurveyStation
        {
            get
            {
                return _SelectedSurveyStation;
            }

            set
            {
                // Copying the station's values into the manual fields means clearing the selection
                // later leaves them as the starting point for manual entry, not blank or stale
                // values.
                _SelectedSurveyStation = value;
                //assign the manual values
                if (_SelectedSurveyStation != null)
                {
                    //update the manual name.
                    _Name = _SelectedSurveyStation.Name;
                    _Category = _SelectedSurveyStation.Category;
                    _X = _SelectedSurveyStation.X;
                    _Y = _SelectedSurveyStation.Y;
                    _Z = _SelectedSurveyStation.Z;
                    _Height = _SelectedSurveyStation.Height;
                    _CenterLine = _SelectedSurveyStation.CenterLine;
                    _CenterOffset = _SelectedSurveyStation.CenterOffset;
                }
                else
                {
                    //manual entry
                    _Name = "Manual Survery Station";

                }
            }
        }

        /// <summary>
        /// Manual selection means that there is no selection form the surface stations
        /// </summary>
        public bool IsManual
        {
            get
            {
                // Manual mode is derived from the selection alone; there is no separate flag to
                // keep in sync.
                return (SelectedSurveyStation == null);
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid Id
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Id;
                }
                else
                {
                    //manual station
                    return _Id;
                }
            }

            set
            {
                // In manual mode the assigned value is dropped and the manual id is always reset
                // to Guid.Empty, so a manual station never carries an id.
                if (IsManual)
                {
                    _Id = Guid.Empty;
                }
                else
                {
                    // Setters throw whenever a station is selected, so callers must clear
                    // SelectedSurveyStation (set it to null) before editing any value.
                    throw new ArgumentException("Survery Station Selected");
                }

            }
        }

        /// <summary>
        /// Gets the workspace identifier.
        /// </summary>
        /// <value>The workspace identifier.</value>
        public Guid WorkspaceId
        {

            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.WorkspaceId;
                }
                else
                {
                    //manual station
                    return _WorkspaceId;
                }
            }

            set
            {
                // As with Id, the assigned value is ignored and the manual workspace id always
                // stays Guid.Empty.
                if (IsManual)
                {
                    _WorkspaceId = Guid.Empty;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }

        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Name;
                }
                else
                {
                    //manual station
                    return _Name;
                }
            }
            set
            {
                if (IsManual)
                {
                    // Unlike Id and WorkspaceId, the remaining manual setters store the value they
                    // are given.
                    _Name = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Category;
                }
                else
                {
                    //manual station
                    return _Category;
                }
            }

            set
            {
                if (IsManual)
                {
                    _Category = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the x.
        /// </summary>
        /// <value>The x.</value>
        public double X
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.X;
                }
                else
                {
                    //manual station
                    return _X;
                }
            }

            set
            {
                if (IsManual)
                {
                    _X = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the y.
        /// </summary>
        /// <value>The y.</value>
        public double Y
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Y;
                }
                else
                {
                    //manual station
                    return _Y;
                }
            }
            set
            {
                if (IsManual)
                {
                    _Y = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the z.
        /// </summary>
        /// <value>The z.</value>
        public double Z
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Z;
                }
                else
                {
                    //manual station
                    return _Z;
                }
            }

            set
            {
                if (IsManual)
                {
                    _Z = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.Height;
                }
                else
                {
                    //manual station
                    return _Height;
                }
            }

            set
            {
                if (IsManual)
                {
                    _Height = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the center line.
        /// </summary>
        /// <value>The center line.</value>
        public LocalSurveyStationModel.CenterLineSide CenterLine
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.CenterLine;
                }
                else
                {
                    //manual station
                    return _CenterLine;
                }
            }
            set
            {
                if (IsManual)
                {
                    _CenterLine = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }

        /// <summary>
        /// Gets the center offset.
        /// </summary>
        /// <value>The center offset.</value>
        public double CenterOffset
        {
            get
            {
                if (!IsManual)
                {
                    //a surface station has been selected
                    return SelectedSurveyStation.CenterOffset;
                }
                else
                {
                    //manual station
                    return _CenterOffset;
                }
            }
            set
            {
                if (IsManual)
                {
                    _CenterOffset = value;
                }
                else
                {
                    throw new ArgumentException("Survery Station Selected");
                }
            }
        }
    }
}
