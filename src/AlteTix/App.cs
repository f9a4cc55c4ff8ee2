/*
 * Sets a navigation page rooted at Home as the main page. When a push notification with an
 * orderCode in its data is opened, it pushes UserOrders for that code on the main thread.
 */
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace AlteTix
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new Views.Home());

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                if (p.Data != null && p.Data.TryGetValue("orderCode", out var orderCode))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await MainPage.Navigation.PushAsync(new Views.UserOrders(orderCode?.ToString()));
                    });
                }
            };
        }
    }
}
