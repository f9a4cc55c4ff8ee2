/*
 * Confirms a booked appointment: the constructor fills the page's labels from its arguments and
 * stored settings, and the button handler sends the appointment to the server. On tap it checks
 * connectivity, disables the button and shows a spinner. It then builds an appointment record from
 * settings and the detail text, serializes it to JSON and PUTs it. It alerts the user and moves to
 * Home on success, and restores the controls in every case.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using AlteTix.Helpers;
using AlteTix.Model;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
	public partial class ConfirmAppointment:ContentPage
	{
		/// <summary>
		/// The arguments only fill labels; the record sent later takes name and mobile from
		/// settings, not from these values.
		/// </summary>
		public ConfirmAppointment(string consultantnamee,string appointmenttimee,string appointmentdatee)
		{
			InitializeComponent();
			patientname.Text = Setings.DisplayName;
			mobileno.Text =Setings.Mobile;
			consultantname.Text = consultantnamee;
			appointmentdate.Text = appointmentdatee;
			appointmenttime.Text = appointmenttimee;

		}

		async void Handle_Clicked(object sender,EventArgs e){
			try {
               if(CrossConnectivity.Current.IsConnected){
               	try{
               		
               // While the request runs, the disabled button stops repeated taps; the finally
               // block re-enables it on success, failure or exception.
               submit.IsEnabled = false;
					activity.IsVisible = true;
					activity.IsRunning = true;
					tblPatientAppointment appointment = new tblPatientAppointment();
					// A non-numeric stored id makes Convert.ToInt64 throw, which the catch below
					// turns into the generic alert.
					appointment.intPatientCode =Convert.ToInt64(Setings.userid);
					appointment.strName = Setings.DisplayName;
					appointment.strMobileNo =  Setings.Mobile;
					appointment.strDetail = Detail.Text;
					appointment.bolIsConfirmed = false;
					appointment.dtmAppointed = DateTime.Now;
					appointment.dtmCreated = DateTime.Now;
					appointment.intCompanyCode = 1;
					appointment.intAppointedByCode = 696;
					appointment.intPatientAppointmentCode = Convert.ToInt64(Setings.AppointmentCode);

					HttpClient client = new HttpClient();
					HttpContent cont = new StringContent(JsonConvert.SerializeObject(appointment), System.Text.Encoding.UTF8, "application/json");
					cont.Headers.ContentType = new MediaTypeHeaderValue("application/json");
               		// Only the status code is checked; the response body is never read.
               		var r = await client.PutAsync(Setings.ApiUrl + "/api/UpdatePatientAppointment", cont);
					if(r.IsSuccessStatusCode){
					await DisplayAlert("Confirmed", "Your appointment has been confirmed", "Ok");
					// Home is pushed on top, so this page stays on the navigation stack.
					await Navigation.PushAsync(new Home());
				}else{
					await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
				}
               	}catch(Exception e1){
					var msg = e1.Message;
					await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
			     }finally{
				submit.IsEnabled = true;
				activity.IsVisible = false;
				activity.IsRunning = false;
			   }
               }else{
               	 await DisplayAlert("Message", "Please check your internet connection", "Ok");
               }
			}catch(WebException ee){
						var msg = ee.Message;
						await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
			} 
		 }
	}
}
