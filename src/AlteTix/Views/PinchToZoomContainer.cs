using System;
using Xamarin.Forms;

namespace AlteTix.Views
{
    // Zooms its content with a pinch: the point under the fingers stays put and the content keeps covering its bounds.
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 1;

        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                currentScale = Content.Scale;
            }
            else if (e.Status == GestureStatus.Running)
            {
                double scale = Math.Max(1, currentScale * e.Scale);
                Content.TranslationX = Follow(Content.TranslationX, Content.Width, e.ScaleOrigin.X, scale);
                Content.TranslationY = Follow(Content.TranslationY, Content.Height, e.ScaleOrigin.Y, scale);
                Content.Scale = currentScale = scale;
            }
        }

        // The translation (around the content's centre) that keeps the fingers' point where it is at the new scale.
        double Follow(double translation, double size, double origin, double scale)
        {
            if (size <= 0) return translation; // not laid out yet: nothing to place
            double half = size / 2, fingers = origin * size - half;
            double moved = fingers - scale / currentScale * (fingers - translation);
            return Math.Max(-half * (scale - 1), Math.Min(half * (scale - 1), moved));
        }
    }
}
