/*
 * Shows the consultant list fetched from the API, with a side menu, a search box and taps that
 * open a timetable popup or a booking page. The constructor binds the menu view model, colours the
 * navigation bar and starts the load. The load fills consultantList, which the search handler
 * later filters, so searching before the download finishes only matches an empty list.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using AlteTix.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DoctoreAppointment : ContentPage
	{


		async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			menu model = (menu)e.ItemData;
			// Menu items are matched by exact display name, so a tapped item whose name matches
			// none of these does nothing.
			if (model.name == "Home")
			{
				await Navigation.PushAsync(new Home());
			}
			else if (model.name == "Reports")
			{
				await Navigation.PushAsync(new Report());
			}
			else if (model.name == "Doctors")
			{
				await Navigation.PushAsync(new Doctors());
			}
			else if (model.name == "Contact Us")
			{
				await Navigation.PushAsync(new ContactUs());
			}
			else if (model.name == "Profile")
			{
				await Navigation.PushAsync(new Profile());
			}
		}

		List<procConsultantListForMobileAPI_Result> consultantList = new List<procConsultantListForMobileAPI_Result>();
		public DoctoreAppointment()
		{
			InitializeComponent();
			this.BindingContext = new MenuViewModel();
			((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
			((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarTextColor = Color.White;
			// This async void call is not awaited, so the constructor returns at once and the list
			// stays empty until the download finishes.
			OnGetConsultantList();
		}

		protected async void OnGetConsultantList()
		{
			try
			{
				// When offline, no request is sent and only an alert is shown.
				var internet = Plugin.Connectivity.CrossConnectivity.Current.IsConnected;
				if (internet)
				{
					try
					{
						activity.IsVisible = true;
						activity.IsRunning = true;
						HttpClient httpClient = new HttpClient();
						// GetStringAsync throws on a non-success status code, and the catch below
						// turns that into the generic alert.
						var responseConsultants = await httpClient.GetStringAsync(Helpers.Setings.ApiUrl + "/api/GetConsultants");
						consultantList = JsonConvert.DeserializeObject<List<procConsultantListForMobileAPI_Result>>(responseConsultants);
						var consultants = new System.Collections.ObjectModel.ObservableCollection<procConsultantListForMobileAPI_Result>(consultantList);
						// Only this first display is sorted by name; the search handler rebuilds
						// from consultantList in its original order.
						MyListView.ItemsSource = consultants.OrderBy(x => x.strFullName).ToList();
					}
					catch (Exception ex)
					{
						var msg = ex.Message;
						await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
					}
					finally
					{
						// The finally block hides the spinner whether the load succeeded or
						// failed.
						activity.IsVisible = false;
						activity.IsRunning = false;
					}	
				}
				else
				{
					await DisplayAlert("Message", "Please check your internet connection", "Ok");
				}
			}
			catch (System.Net.WebException rException)
			{
				string errorResponse = rException.Message;
				await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
			}
		}

		private async void Handle_Clicked(object sender, EventArgs e)
		{
			var info = (procConsultantListForMobileAPI_Result)((Button)sender).CommandParameter;
			// The button's CommandParameter carries the row's consultant, whose code picks the
			// timetable shown in the popup.
			await Navigation.PushPopupAsync(new ConsultantTimetable(info.intConsultantCode), true);
		}

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
			// Clearing the box restores the full list, unsorted; otherwise a row matches
			// case-insensitively on name or speciality, so typing "card" keeps a "Cardiology"
			// consultant.
			if (string.IsNullOrEmpty(e.NewTextValue))
				MyListView.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<procConsultantListForMobileAPI_Result>(consultantList);
			else
				MyListView.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<procConsultantListForMobileAPI_Result>(consultantList.Where(x => x.strFullName.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant()) || x.strFullName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant()) || x.strSpecialityName.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant()) || x.strSpecialityName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())));
        }

        private async void Handle_ItemTapped_1(object sender, ItemTappedEventArgs e)
        {
			var consultant = (procConsultantListForMobileAPI_Result)e.Item;
			// Consultants who take no appointments get an alert instead of the booking page.
			if (consultant.bolIsAppointmentRequired == false)
			{
				await DisplayAlert("Alert", "This consultant serves first come first serve basis. Please contact 012-3456789", "Ok");
			}
            else
            {				
				await Navigation.PushAsync(new Appointment(consultant.intConsultantCode, consultant.strFullName, consultant.strQualification, consultant.strSpecialityName, consultant.vbrPicutre));
            }			
        }
    }
}
