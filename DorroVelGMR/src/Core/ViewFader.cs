/*
 * Fades one Android view in or out over 250 ms, awaiting an equal delay so callers can await the
 * end of the fade before continuing.
 */
using System.Threading.Tasks;
using Android.Views;
using Java.Lang;

namespace DorroVel.GMR.Core
{
    public class ViewFader : Object
    {
        private View _view;

        public ViewFader(View view)
        {
            _view = view;
        }

        public async Task FadeIn()
        {
            _view.Visibility = ViewStates.Visible;
            _view.Animate().Alpha(1f).SetDuration(250).SetListener(null);

            await Task.Delay(250);
        }

        public async Task FadeOut()
        {
            _view.Animate().Alpha(0f).SetDuration(250).SetListener(null);

            await Task.Delay(250);

            // The view leaves the layout only after the delay, so the fade-out is visible before
            // the view disappears.
            _view.Visibility = ViewStates.Gone;
        }
    }
}
