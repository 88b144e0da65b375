/*
 * Contract with a single call that resumes all queues.
 */
namespace Velnelor.Desktop.Core.CommandProcessor;

public interface IResumeQueue
{
    void ResumeAllQueues();
}
