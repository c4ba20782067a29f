/*
 * Declares a progress bar that can start and stop, the session keys for its progress and thread
 * object, and a completion delegate that takes a row total.
 */
namespace Alnovo.Controls {
    public delegate void OnOnCompleteRenderRowsHandler(int iTotal_rows);

    public interface IProgressBar {

        void Start();
        void Stop();
        string ProgressBarSessionParamName { get; }
        string ThreadObjectSessionParamName { get; }
    }
}
