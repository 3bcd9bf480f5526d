/*
 * Main-screen view model that lists SoudureSQL and MeulageSQL rows from the local SQLite database
 * in ALROLIN_Client.db, filters them by sent status and text, and opens SoudurePage or MeulagePage
 * to create or edit them. fillDataMain is the one refresh path: the filter setters, the
 * ApplyFilter command, OnNavigatedTo and the send command all lead to it, and it rebuilds
 * SoudureMeulages on the main thread. The send command pushes each unsent row through DataIOHelper
 * and stamps Flag_sent and Date_sent_ticks only on success. A scan fills Qrcode or
 * IdentificationCharge and shows the flash label, whose data can then seed a new SA soudure.
 */
using ALROLIN.Models;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Acr.UserDialogs;
using Xamarin.Forms;
using System;
using ALROLIN.Views;
using Xamarin.Essentials;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using ALROLIN.Helpers;
using SQLite;

namespace ALROLIN.ViewModels
{
	public class MainPageViewModel : ViewModelBase
	{

		#region "Fields"

		/// <summary>
		/// Held by fillDataMain while it reads both tables and builds the merged list.
		/// </summary>
		private readonly object LockRefresh = new object();
		/// <summary>
		/// Never mutated item by item; fillDataMain assigns a whole new collection through the
		/// SoudureMeulages setter so the binding is notified.
		/// </summary>
		private ObservableCollection<ItemsSoudureMeulage> _soudureMeulages = new ObservableCollection<ItemsSoudureMeulage>();

		#endregion

		private String statusConnexion;

		public DelegateCommand ApplyFilter { get; }
		public DelegateCommand<string> AddNewOperation { get; }
		public DelegateCommand<ItemsSoudureMeulage> CreateMeulage { get; }
		public DelegateCommand<ItemsSoudureMeulage> SelectedSoudureMeulage { get; }
		public DelegateCommand SendSoudureMoulage { get; }
		public DelegateCommand FlashDataMatrix { get; }
		public DelegateCommand CloseFlash { get; }
		public DelegateCommand AddNewOperationSA { get; }


		#region "V2"

		public ObservableCollection<ItemsSoudureMeulage> SoudureMeulages
		{
			get { return _soudureMeulages; }
			set { SetProperty(ref _soudureMeulages, value); }
		}

		private string titleOperation = "";
		public String TitleOperation
		{
			get { return titleOperation; }
			set { SetProperty(ref titleOperation, value); }
		}

		private string username = "";
		public String Username
		{
			get { return username; }
			set { SetProperty(ref username, value); }
		}

		/// <summary>
		/// Counts rows of both tables whose Flag_sent is false, e.g. 2 unsent SoudureSQL plus 1
		/// unsent MeulageSQL gives 3; it queries the database on every read and raises no change on
		/// its own.
		/// </summary>
		public int NbOperationSent
		{
			get { return ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Flag_sent == false).Count() + 
					ALROLIN_Client.db.Table<MeulageSQL>().Where(s => s.Flag_sent == false).Count(); }
		}

		/// <summary>
		/// Reading the message also raises NbOperationSent so bound count labels re-query; the text
		/// is chosen by count: 0, 1, or any other value, which is read again for the format.
		/// </summary>
		public String UserMessage
		{
            get
            {
				RaisePropertyChanged("NbOperationSent");
				switch (NbOperationSent)
				{
					case 0:
						return "Vous êtes à jour";
					case 1:
						return "Vous avez 1 opération à envoyer";
					default:
						return String.Format("Vous avez {0} opérations à envoyer",NbOperationSent);
				}
			}
		}

		#endregion

		public String StatusConnexion
		{
			get { return statusConnexion; }
			set { SetProperty(ref statusConnexion, value); }
		}

		public String VersionApp
		{
			get
			{
				return String.Format("Version {0}", VersionTracking.CurrentVersion);
			}
		}
		public String DateMAJ
		{
			get
			{
				// Shows today's date, not a stored update date, as day.month.year with day and
				// month padded to two digits (5 becomes "05") and the year to four.
				return String.Format("Mise à jour {0}", String.Format("{0:D2}.{1:D2}.{2:D4}", DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year));
			}
		}

		/// <summary>
		/// Each filter setter refreshes only when set to true and clears no other flag;
		/// fillDataMain checks All, Sent, UnSent in that order, so the last true flag decides the
		/// query and title.
		/// </summary>
		bool filterAll = true;
		public bool FilterAll
		{
			get { return filterAll; }
			set { SetProperty(ref filterAll, value); if (value) fillDataMain(); }
		}


		bool filterSent = false;
		public bool FilterSent
		{
			get { return filterSent; }
			set { SetProperty(ref filterSent, value); if (value) fillDataMain(); }
		}
		bool filterUnSent = false;
		public bool FilterUnSent
		{
			get { return filterUnSent; }
			set { SetProperty(ref filterUnSent, value); if (value) fillDataMain(); }
		}

		private String textFilter = "";
		public String TextFilter
		{
			get { return textFilter; }
			set
			{
				SetProperty(ref textFilter, value);
				// An empty text refreshes at once; any other text only applies on the next
				// refresh, such as the ApplyFilter command.
				if (value == "")
				{
					fillDataMain();
				}
			}
		}

		/// <summary>
		/// Holds the decoded DATA_MATRIX scan; its FlashValue becomes the "datamatrix" parameter of
		/// a new SA soudure.
		/// </summary>
		IdentificationProduit identificationCharge = new IdentificationProduit();
		public IdentificationProduit IdentificationCharge
		{
			get { return identificationCharge; }
			set { SetProperty(ref identificationCharge, value); }
		}
		string qrcode = "";
		public string Qrcode
		{
			get { return qrcode; }
			set { SetProperty(ref qrcode, value); }
		}
		bool viewLabelFlash = false;
		public bool ViewLabelFlash
		{
			get { return viewLabelFlash; }
			set { SetProperty(ref viewLabelFlash, value); }
		}

		public MainPageViewModel(INavigationService navigationService) : base(navigationService)
		{
			this.Title = "Suivi Soudures et Meulages";
			// App.status is read once here; nothing else in this class updates StatusConnexion.
			StatusConnexion = App.status ? $"Status {App.LABEL_STATUS_OK}" : $"Status {App.LABEL_STATUS_FAILED}";

			ApplyFilter = new DelegateCommand(async () => { await fillDataMain(); });
			AddNewOperation = new DelegateCommand<string>(AddNewOperationExecute);
			CreateMeulage = new DelegateCommand<ItemsSoudureMeulage>(CreateMeulageExecute);
			SendSoudureMoulage = new DelegateCommand(SendSoudureMoulageExecute);
			SelectedSoudureMeulage = new DelegateCommand<ItemsSoudureMeulage>(SelectedSoudureMeulageExecute);

			FlashDataMatrix = new DelegateCommand(async () => { await FlashDataMatrix_Execute(); });
			CloseFlash = new DelegateCommand(CloseFlash_Execute);
			AddNewOperationSA = new DelegateCommand(async () => { await AddNewOperationSA_Execute(); });
		}
		/// <summary>
		/// Opens SoudurePage for a new record (curindex -1) in SA mode with the scanned value; the
		/// 200 ms delay lets the loading dialog render before navigation starts.
		/// </summary>
		private async Task AddNewOperationSA_Execute()
		{
			try
			{
				ViewLabelFlash = false;
				NavigationParameters param = new NavigationParameters();
				UserDialogs.Instance.ShowLoading();
				await Task.Delay(200);
				param.Add("curindex", -1);
				param.Add("mode_soudage", "SA");
				param.Add("datamatrix", IdentificationCharge.FlashValue);
				await NavigationService.NavigateAsync("SoudurePage", param);
			}
			catch (Exception ex1)
			{
				UserDialogs.Instance.HideLoading();
				await App.Current.MainPage.DisplayAlert("Erreur !", ex1.Message, "OK");
			}
			// Runs after navigation or after an error; FlashValue was already copied into param,
			// so resetting the scan state here does not affect the opened page.
			CloseFlash_Execute();
		}

		/// <summary>
		/// Resets to a new empty IdentificationProduit rather than null, so bindings on its members
		/// keep a source.
		/// </summary>
		private void CloseFlash_Execute()
		{
			ViewLabelFlash = false;
			IdentificationCharge = new IdentificationProduit();
			Qrcode = "";
		}
		/// <summary>
		/// After confirmation, opens MeulagePage for a new meulage (curindex -1) tied to the chosen
		/// soudure through curindexSoudure set to its id.
		/// </summary>
		private async void CreateMeulageExecute(ItemsSoudureMeulage soudure)
		{
			if (await App.Current.MainPage.DisplayAlert("Confirmation", "Voulez-vous créer un meulage à partir de cette soudure ?", "Oui", "Non"))
			{
				NavigationParameters param = new NavigationParameters();
				param.Add("curindex", -1);
				param.Add("curindexSoudure", soudure.id);
				UserDialogs.Instance.ShowLoading();
				await Task.Delay(200);
				await NavigationService.NavigateAsync("MeulagePage", param);
			}
		}
		/// <summary>
		/// Opens the existing record by id: TypeItem "SA" or "SE" goes to SoudurePage, "M" to
		/// MeulagePage, and any other value navigates nowhere.
		/// </summary>
		private async void SelectedSoudureMeulageExecute(ItemsSoudureMeulage Item)
		{
			try
			{
				UserDialogs.Instance.ShowLoading();
				await Task.Delay(200);
				NavigationParameters param = new NavigationParameters();
				param.Add("curindex", Item.id);
				switch (Item.TypeItem)
				{
					case "SA":
					case "SE":
						await NavigationService.NavigateAsync("SoudurePage", param);
						break;
					case "M":
						await NavigationService.NavigateAsync("MeulagePage", param);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				await App.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
			}
		}
		/// <summary>
		/// Returns silently with no server URL or no network; otherwise sends every unsent soudure,
		/// then every unsent meulage, one at a time and in sequence.
		/// </summary>
		private async void SendSoudureMoulageExecute()
		{
			if (ALROLIN_Client.serverurl == null) return;
			if (!NetworkInterface.GetIsNetworkAvailable()) return;

			// TableQuery is lazy, so Count and the foreach below each run their own query against
			// the table.
			TableQuery<SoudureSQL> query_soudure_unsent = ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Flag_sent == false);
			if (query_soudure_unsent.Count() > 0)
			{

				UserDialogs.Instance.ShowLoading("Envoi Soudure(s)");

				// Attente pour permettre l'affichage du loading
				await Task.Delay(200);

				foreach (var soudure in query_soudure_unsent)
				{
					// Send Data to Database
					bool resultSent = await DataIOHelper.SendInetSoudureSQLV3Async(soudure); 
					// A failed send leaves Flag_sent false and the row is not rewritten, so it
					// stays unsent and is sent again on the next run.
					soudure.Flag_sent = resultSent;
					if (soudure.Flag_sent == true )
					{
						// Local-time ticks, later shown by FormatDateSent as year-month-day.
						soudure.Date_sent_ticks = DateTime.Now.Ticks;
						// Update soudure sent
						ALROLIN_Client.db.InsertOrReplace(soudure);
					}
				}
			}

			TableQuery<MeulageSQL> query_meulage_unsent = ALROLIN_Client.db.Table<MeulageSQL>().Where(m => m.Flag_sent == false);
			if (query_meulage_unsent.Count() > 0)
			{
				UserDialogs.Instance.ShowLoading("Envoi Meulage(s)");

				// Attente pour permettre l'affichage du loading
				await Task.Delay(200);

				foreach (var meulage in query_meulage_unsent)
				{
					// Send Data to Database
					bool resultSent = await DataIOHelper.SendInetMeulageSQLV3Async(meulage);
					meulage.Flag_sent = resultSent;
					if (meulage.Flag_sent == true)
					{
						// Update meulage sent
						meulage.Date_sent_ticks = DateTime.Now.Ticks;
						ALROLIN_Client.db.InsertOrReplace(meulage);
					}
				}
			}
			// Refreshes so sent rows leave the unsent view and the UserMessage count updates
			// before the loading dialog is hidden.
			await fillDataMain();
			UserDialogs.Instance.HideLoading();
		}

		/// <summary>
		/// The command parameter picks the page: "SE" or "SA" open SoudurePage with that
		/// mode_soudage, "M" opens MeulagePage, and any other value does nothing; all start a new
		/// record with curindex -1.
		/// </summary>
		private async void AddNewOperationExecute(string _typeOperation)
		{
			NavigationParameters param = new NavigationParameters();
			param.Add("curindex", -1);
			switch (_typeOperation)
			{
				case "SE":
				case "SA":
					try
					{
						UserDialogs.Instance.ShowLoading();
						await Task.Delay(200);
						param.Add("mode_soudage", _typeOperation);
						await NavigationService.NavigateAsync("SoudurePage", param);
					}
					catch (Exception ex1)
					{
						UserDialogs.Instance.HideLoading();
						await App.Current.MainPage.DisplayAlert("Erreur !", ex1.Message, "OK");
					}
					break;
				case "M":
					try
					{
						UserDialogs.Instance.ShowLoading();
						await Task.Delay(200);
						await NavigationService.NavigateAsync("MeulagePage", param);
					}
					catch (Exception ex1)
					{
						UserDialogs.Instance.HideLoading();
						await App.Current.MainPage.DisplayAlert("Erreur !", ex1.Message, "OK");
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Each arrival resets the filters; setting TextFilter to "" and FilterAll to true each
		/// call fillDataMain, so the list is rebuilt twice, and Username keeps its old value when
		/// no "username" parameter is passed.
		/// </summary>
		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			await MainThread.InvokeOnMainThreadAsync(() => {
				UserDialogs.Instance.ShowLoading();

				TextFilter = "";
				FilterAll = true;
				if (parameters.ContainsKey("username"))
				{
					Username = parameters.GetValue<string>("username");
				}

				UserDialogs.Instance.HideLoading();
			});
		}

		/// <summary>
		/// Raises UserMessage first so the count label recomputes, then builds one list from both
		/// tables using the active filter flag and the text filter, sorts it and replaces
		/// SoudureMeulages; any exception is shown as an alert.
		/// </summary>
		public async Task fillDataMain()
		{
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				try
				{
					RaisePropertyChanged("UserMessage");

					lock (LockRefresh)
					{
						List<ItemsSoudureMeulage> itemsL = new List<ItemsSoudureMeulage>();

						// Get Soudures
						String filter = TextFilter.Trim().ToLower();

						List<SoudureSQL> soudures = new List<SoudureSQL>();
						// If no flag is true, both lists stay empty and TitleOperation keeps its
						// previous value.
						if (FilterAll)
						{
							soudures = ALROLIN_Client.db.Table<SoudureSQL>().OrderByDescending(s => s.Date_soudure).ToList();
							TitleOperation = "Mes opérations récentes";
						}
						if (FilterSent)
						{
							soudures = ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Flag_sent == true).OrderByDescending(s => s.Date_soudure).ToList();
							TitleOperation = "Mes opérations envoyées";
						}
						if (FilterUnSent)
						{
							soudures = ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Flag_sent == false).OrderByDescending(s => s.Date_soudure).ToList();
							TitleOperation = "Mes opérations à envoyer";
						}
						foreach (var soudure in soudures)
						{
							// The text is trimmed and lowercased and matched as a substring of
							// Par_chantier or Par_localization, e.g. " ABC " matches a chantier
							// "Site abc 2"; a null field throws and ends in the alert below.
							if (filter == "" || (soudure.Par_chantier.ToLower().Contains(filter) || soudure.Par_localization.ToLower().Contains(filter)))
							{
								var it = new ItemsSoudureMeulage()
								{
									DateOperation = soudure.Date_soudure
										,
									id = soudure.Id
										,
									TypeItem = soudure.Mode_soudage
										,
									Par_chantier = soudure.Par_chantier
										,
									Par_intervention = soudure.Par_intervention
										,
									Par_localization = soudure.Par_localization
										,
									Identification_soudure = soudure.Identification_soudure
										,
									Date = soudure.Date
										,
									Flag_sent = soudure.Flag_sent
										,
									DateSent = FormatDateSent(soudure.Flag_sent, soudure.Date_sent_ticks)
										, Loc_pk = soudure.Loc_pk
										, ViewItemMeulage = true

								};
								// Soudure items take TypeItem from Mode_soudage and set
								// ViewItemMeulage, which meulage items leave unset.
								itemsL.Add(it);
							}
						}
						// Get Meulages
						List<MeulageSQL> meulages = new List<MeulageSQL>();
						if (FilterAll)
						{
							meulages = ALROLIN_Client.db.Table<MeulageSQL>().OrderByDescending(s => s.Date_meulage).ToList();
						}
						if (FilterSent)
						{
							meulages = ALROLIN_Client.db.Table<MeulageSQL>().Where(s => s.Flag_sent == true).OrderByDescending(s => s.Date_meulage).ToList();
						}
						if (FilterUnSent)
						{
							meulages = ALROLIN_Client.db.Table<MeulageSQL>().Where(s => s.Flag_sent == false).OrderByDescending(s => s.Date_meulage).ToList();
						}
						foreach (var meulage in meulages)
						{
							if (filter == "" || (meulage.Par_chantier.ToLower().Contains(filter) || meulage.Par_localization.ToLower().Contains(filter)))
							{
								var it = new ItemsSoudureMeulage()
								{
									DateOperation = meulage.Date_meulage
										,
									id = meulage.Id
										,
									TypeItem = "M"
										,
									Par_chantier = meulage.Par_chantier
										,
									Par_intervention = meulage.Par_intervention
										,
									Par_localization = meulage.Par_localization
										,
									Identification_soudure = meulage.Identification_soudure
										,
									Date = meulage.Date
										,
									Flag_sent = meulage.Flag_sent
										,
									DateSent = FormatDateSent(meulage.Flag_sent, meulage.Date_sent_ticks),
									Loc_pk = meulage.Loc_pk
								};
								itemsL.Add(it);
							}
						}
						// Sorting the merged list by DateOperation interleaves soudures and
						// meulages by date, newest first, whatever the per-table order.
						SoudureMeulages = new ObservableCollection<ItemsSoudureMeulage>(itemsL.OrderByDescending(x => x.DateOperation).ToList());
					}
				}
				catch (Exception ex1)
				{
					UserDialogs.Instance.HideLoading();
					await App.Current.MainPage.DisplayAlert("Erreur !", ex1.Message, "OK");
				}
			 });
		}

		/// <summary>
		/// Returns year-month-day only when the row is sent and has positive ticks; a row flagged
		/// sent with ticks 0 gives an empty string.
		/// </summary>
		private string FormatDateSent(bool _sent, long _dateSent)
		{
			if (_sent && _dateSent > 0)
			{
				DateTime d = new DateTime(_dateSent);
				return String.Format("{0:D4}-{1:D2}-{2:D2}", d.Year, d.Month, d.Day);
			}
			return "";
		}

		/// <summary>
		/// A null result, as when the scan is cancelled, changes nothing; QR_CODE stores the raw
		/// text, DATA_MATRIX is decoded through App.DecodeDataMatrix and shows the label only if
		/// the result is not null, and other formats are ignored.
		/// </summary>
		public async Task FlashDataMatrix_Execute()
		{
			var scanner = new ZXing.Mobile.MobileBarcodeScanner();
			ZXing.Result result = null;
			try
			{
				result = await scanner.Scan();
				if (result != null)
				{
					switch (result.BarcodeFormat.ToString())
					{
						case "QR_CODE":
							this.Qrcode = result.Text;
							ViewLabelFlash = true;
							break;
						case "DATA_MATRIX":
							this.IdentificationCharge = App.DecodeDataMatrix.DecryptDataMatrix(result.Text);
							if (this.IdentificationCharge != null)
							{
								ViewLabelFlash = true;

							}
							break;
						default:
							break;
					}

				}
			}
			catch (Exception ex)
			{
				await App.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
			}
		}
	}
}
