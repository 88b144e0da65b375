/*
 * Message reporting a failed update attempt; the constructor wraps the caught exception, its stage
 * and a message into an AutoUpdateFailedException.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	public class UpdateFailedEvent : TinyMessageBase
	{
		public UpdateFailedEvent(object sender, Exception exception, AutoUpdateFailedException.FailureType failureType, string message) : base(sender)
		{
			Exception = new AutoUpdateFailedException(failureType, message, exception);
		}

		public AutoUpdateFailedException Exception { get; set; }
	}
}
