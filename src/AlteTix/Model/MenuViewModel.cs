/*
 * Fixed side-menu list of six entries, each a display name and an image file name. The list is
 * built per instance in an ObservableCollection, so bound lists see later additions or removals.
 */
using System.Collections.ObjectModel;

namespace AlteTix.Model
{
    public class MenuViewModel
    {
        public ObservableCollection<menu> menus { get; set; }

        public MenuViewModel()
        {
            // The order of this list is the order in which the menu shows its entries.
            menus = new ObservableCollection<menu>
            {
                new menu { name = "Home", image = "home.png" },
                new menu { name = "Appointments", image = "appointment.png" },
                new menu { name = "Reports", image = "report.png" },
                new menu { name = "Doctors", image = "doctor.png" },
                new menu { name = "Contact Us", image = "contactus.png" },
                new menu { name = "Profile", image = "profile.png" }
            };
        }
    }
}
