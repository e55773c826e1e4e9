/*
 * Declares search, error and save signals plus Stop; the play methods return void.
 */
namespace BRADENO.ServiceLayer.Abstract;

public interface ISoundHandler
{
    void PlaySearchSignalAsync();

    void Stop();

    void PlayErrorSignalAsync();

    void PlaySaveSignalAsync();
}
