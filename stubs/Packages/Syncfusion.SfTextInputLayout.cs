// Stand-in for Syncfusion's SfTextInputLayout for Xamarin.Forms (a paid package, not served here): own
// code written from the app's XAML, not the vendor's. A container holding its input view (the child
// content in XAML, or InputView set outright) with a hint.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty("InputView")]
    public class SfTextInputLayout : View
    {
        View inputView;

        public View InputView
        {
            get => inputView;
            set
            {
                if (ReferenceEquals(inputView, value)) return;
                var old = inputView;
                inputView = value;
                SetChild(old, value);
                OnPropertyChanged();
            }
        }

        public string Hint { get; set; }

        public override IEnumerable<Element> LogicalChildren
        {
            get { if (inputView != null) yield return inputView; }
        }
    }
}
