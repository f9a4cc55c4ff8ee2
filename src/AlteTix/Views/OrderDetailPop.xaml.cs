/*
 * Shows every locally stored procGetServices_Result row in a list each time the popup appears,
 * reading them through the SQLite connection that the parameterless constructor obtains.
 */
using Newtonsoft.Json;
using AlteTix.Model;
using AlteTix.persistence;
using Rg.Plugins.Popup.Pages;
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPop : PopupPage
    {
        SQLiteAsyncConnection _connection;
        ObservableCollection<procGetServices_Result> _LocalItem = new ObservableCollection<procGetServices_Result>();

        public OrderDetailPop(int id)
        {


        }
        public OrderDetailPop()
        {
            InitializeComponent();
            _connection = DependencyService.Get<ISQLiteDb>().GetConnection();
        }
        protected override async void OnAppearing()
        {
            // Creates the table if it is absent, so the query below succeeds on first use.
            await _connection.CreateTableAsync<procGetServices_Result>();
            var getall = await _connection.Table<procGetServices_Result>().ToListAsync();
            // A new collection is built each time, so reappearing does not duplicate rows.
            _LocalItem = new ObservableCollection<procGetServices_Result>(getall);

            mylistview.ItemsSource = _LocalItem;
            base.OnAppearing();
        }
    }
}
