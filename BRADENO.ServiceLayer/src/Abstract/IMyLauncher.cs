/*
 * Declares opening a URL. OpenAsync returns void, so callers cannot await it or observe failure.
 */
namespace BRADENO.ServiceLayer.Abstract;

public interface IMyLauncher
{
    public void OpenAsync(string url);
}
