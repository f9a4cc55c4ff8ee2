/*
 * Contract for showing a coloured badge text on a page's toolbar item.
 */
using Xamarin.Forms;

namespace AlteTix.Services
{
    public interface IToolbarItemBadgeService
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
