/*
 * Mirror job status that also carries a file name; Status is fixed by the constructor, while
 * Error, Message and FileName can be set afterwards.
 */
namespace Pribevel.Sync {

	public class ImageMirrorJobStatus: IMirrorJobStatus {

		#region Public Properties

		public MirrorStatus Status {
			get;
		}

		public MirrorError Error {
			get;
			set;
		}

		public string Message {
			get;
			set;
		}

		public string FileName {
			get;
			set;
		}

		#endregion

		#region Constructors

		public ImageMirrorJobStatus(MirrorStatus status) {
			Status = status;
		}

		#endregion
	}
}
