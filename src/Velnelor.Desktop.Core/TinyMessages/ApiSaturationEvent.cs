/*
 * Bus message carrying a back-off delay after the API reports saturation; the delay is both the
 * message content and BackOffDelay.
 */
using Velnelor.Desktop.Client.Exceptions;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ApiSaturationEvent : GenericTinyMessage<int>
    {
        private readonly int _backOffDelay;

        public ApiSaturationEvent(object sender, int backOffDelay) : base(sender, backOffDelay)
        {
            _backOffDelay = backOffDelay;
        }

        /// <summary>
        /// Copies the exception's BackOffDelaySeconds; a null exception throws while that value is
        /// read.
        /// </summary>
        public ApiSaturationEvent(object sender, VelnelorApiSaturatedException innerException)
            : this (sender, innerException.BackOffDelaySeconds)
        {
        }

        public int BackOffDelay
        {
            get { return _backOffDelay; }
        }
    }
}
