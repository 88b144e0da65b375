/*
 * Session lifecycle with a parameterless Start and Stop pair.
 */
namespace Velnelor.Desktop.Core.UI;

public interface IApplicationSession
{
    void Start();
    void Stop();
}
