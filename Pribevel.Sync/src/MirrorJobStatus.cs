/*
 * Mirror job status whose Status is fixed at construction; Error and Message stay settable and
 * start as None and null.
 */
namespace Pribevel.Sync {

	public class MirrorJobStatus: IMirrorJobStatus {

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

		#endregion

		#region Constructors

		public MirrorJobStatus(MirrorStatus status) {
			Status = status;
		}

		#endregion
	}
}
