/*
 * Drives the page that creates or edits one SoudureSQL record in the local ALROLIN_Client.db
 * database, including two scanned product codes. OnNavigatedTo reads "curindex": a negative value
 * builds a new record with a fresh uuid and the "mode_soudage" parameter, plus an optional
 * "datamatrix" code for SA; any other value loads the row with that Id. The raw codes live in
 * Soudure.Charge and Soudure.Moule. Their decoded forms from App.DecodeDataMatrix sit in
 * IdentificationCharge and IdentificationMoule and are decoded again on each arrival. Saving
 * validates, inserts or replaces depending on curindex, publishes ALROLIN_Client.cursoudureSQL and
 * goes back; a record with Flag_sent set is only closed.
 */
using ALROLIN.Helpers;
using ALROLIN.Models;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Mobile;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ALROLIN.ViewModels
{
    public class SoudurePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Negative for a new record with no row yet; otherwise the Id from the "curindex"
        /// parameter or the value Insert returned on a first save, which makes later saves use
        /// InsertOrReplace.
        /// </summary>
        int curindex = -1;
        public DelegateCommand<string> FlashCode { get; private set; }
        public DelegateCommand SaveSoudure { get; private set; }
        public DelegateCommand Close { get; private set; }
        public DelegateCommand Cancel { get; private set; }
        public DelegateCommand TakePhoto { get; set; }
        public DelegateCommand PickPhoto { get; set; }
        public DelegateCommand DelPhoto { get; set; }

        private ObservableCollection<ChantierSQL> _listOfChantier = new ObservableCollection<ChantierSQL>();
        /// <summary>
        /// Holds only chantiers whose Cloture is false, loaded in OnNavigatedTo.
        /// </summary>
        public ObservableCollection<ChantierSQL> ListOfChantier
        {
            get { return _listOfChantier; }
            set { SetProperty(ref _listOfChantier, value); }
        }

        /// <summary>
        /// These pickers rebuild their fixed choices on every read.
        /// </summary>
        public ObservableCollection<string> List_Mode { get { return new ObservableCollection<string> { "SE", "SA" }; } }

        public ObservableCollection<string> List_Procede { get { return new ObservableCollection<string> { "AP", "PLA", "PLI", "PLR", "SKV", "SRG", "SRG-N" }; } }
        public ObservableCollection<string> List_TypeSoudure { get { return new ObservableCollection<string> { "Large", "JIC", "AD", "Libér", "Coupon", "App", "RR", "Talon d'aiguille", "Pointe d'aiguille", "Talon de cœur", "Pointe de cœur", "Incorporation" }; } }

        public ObservableCollection<string> List_defaut_metallurgique { get { return new ObservableCollection<string> { "Aucun", "Autre", "Soufflures", "Inclusions de pâte à luter", "Inclusions de sable", "Retassures", "Inclusions de corridon", "Criques", "Bavures", "Crètes de coq", "Manque de métal", "Arrachement de métal à froid au patin", "Géométrique" }; } }

        private ChantierSQL chantierSelect;
        public ChantierSQL ChantierSelect
        {
            get { return chantierSelect; }
            // Writes the chosen chantier's Display and Id into the current Soudure, so the record
            // must be assigned first; a null value writes nothing.
            set
            {
                SetProperty(ref chantierSelect, value);
                if (value != null)
                {
                    Soudure.Par_chantier = value.Display;
                    Soudure.Par_chantier_id = value.Id;
                }
            }
        }


        private SoudureSQL _soudure = new SoudureSQL();
        public SoudureSQL Soudure
        {
            get { return _soudure; }
            set { SetProperty(ref _soudure, value); }
        }

        /// <summary>
        /// Decoded form of Soudure.Charge; the scan in FlashCode_Execute updates both together.
        /// </summary>
        private IdentificationProduit _identificationCharge;

        public IdentificationProduit IdentificationCharge
        {
            get { return _identificationCharge; }
            set { SetProperty(ref _identificationCharge, value); }
        }

        /// <summary>
        /// Decoded form of Soudure.Moule, kept in step with it the same way.
        /// </summary>
        private IdentificationProduit _identificationMoule;

        public IdentificationProduit IdentificationMoule
        {
            get { return _identificationMoule; }
            set { SetProperty(ref _identificationMoule, value); }
        }

        private byte[] photo;

        /// <summary>
        /// Bound copy of the picture; the stored file is managed by DataIOHelper under
        /// Soudure.uuid.
        /// </summary>
        public byte[] Photo
        {
            get { return photo; }
            set { SetProperty(ref photo, value); }
        }


        public SoudurePageViewModel(INavigationService navigationService)
         : base(navigationService)
        {
            FlashCode = new DelegateCommand<string>(FlashCode_Execute);
            SaveSoudure = new DelegateCommand(SaveSoudure_Execute);
            Close = new DelegateCommand(Close_Execute);
            Cancel = new DelegateCommand(Cancel_Execute);
            TakePhoto = new DelegateCommand(TakePhoto_Execute);
            PickPhoto = new DelegateCommand(PickPhoto_Execute);
            DelPhoto = new DelegateCommand(DelPhoto_Execute);
        }

        private void DelPhoto_Execute()
        {
            // Deletes the stored picture at once rather than on save.
            DataIOHelper.Delete_photo(Soudure.uuid);
            Photo = null;
        }

        private async void PickPhoto_Execute()
        {
            // Null when the picker is dismissed, leaving the current photo in place.
            var result = await MediaPicker.PickPhotoAsync();
            if (result != null)
            {
                Photo = DataIOHelper.streamToByteArray(await result.OpenReadAsync());
                // Saved straight away under the uuid, independent of SaveSoudure.
                DataIOHelper.Write_photo(Soudure.uuid, Photo);
            }
        }

        private async void TakePhoto_Execute()
        {
            var result = await MediaPicker.CapturePhotoAsync();
            if (result != null)
            {
                Photo = DataIOHelper.streamToByteArray(await result.OpenReadAsync());
                DataIOHelper.Write_photo(Soudure.uuid, Photo);
            }
        }

        private async void Cancel_Execute()
        {
            if (await Application.Current.MainPage.DisplayAlert("Confirmation", "Êtes-vous certain de vouloir annuler les modifications ?", "Oui", "Non"))
            {
                await NavigationService.GoBackAsync();
            }
        }

        private async void Close_Execute()
        {
            // Sent records close without a prompt; others go through the confirmation in
            // Cancel_Execute.
            if (Soudure.Flag_sent == true)
            {
                await NavigationService.GoBackAsync();
            }
            else
            {
                Cancel_Execute();
            }
        }

        private void SelectOTP_Execute(ChantierSQL obj)
        {
            Soudure.Par_chantier_id = obj.Id;
        }



        private async void SaveSoudure_Execute()
        {
            try
            {
                // A record already sent is never written again; the save button then just closes.
                if (!Soudure.Flag_sent)
                {
                    App.ControlValid = true;
                    var List_NoValid = Soudure.FormulaireIsValid();
                    if (List_NoValid.Count == 0)
                    {

                        // When the Insert result stored below is not negative, a second save
                        // during the same visit replaces instead of inserting.
                        if (curindex >= 0)
                        {
                            ALROLIN_Client.db.InsertOrReplace(Soudure);
                        }
                        else
                        {
                            curindex = ALROLIN_Client.db.Insert(Soudure);
                        }

                        // Makes the saved record available through ALROLIN_Client before
                        // returning.
                        ALROLIN_Client.cursoudureSQL = Soudure;
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        // One line per invalid field, built on the calling thread; only the alert
                        // itself is posted to the main thread, and it is not awaited.
                        string ListField = "";
                        foreach (var item in List_NoValid)
                        {
                            ListField += item.TextUser + Environment.NewLine;
                        }

                        MainThread.BeginInvokeOnMainThread(
                         async () =>
                         {
                             await Application.Current.MainPage.DisplayAlert("Vous devez saisir les informations suivantes !", ListField, "OK");
                         }
                         );
                    }
                }
                else
                {
                    Close_Execute();
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
            }
        }


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            try
            {
                // Loading runs on the main thread; an exception inside it comes back through this
                // await to the catch, which also hides the loading indicator.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    App.ControlValid = false;
                    ListOfChantier = new ObservableCollection<ChantierSQL>(ALROLIN_Client.db.Table<ChantierSQL>().Where(x => x.Cloture == false).ToList());
                    // Kept in the field to pick between Insert and InsertOrReplace in
                    // SaveSoudure_Execute.
                    curindex = parameters.GetValue<int>("curindex");

                    if (curindex < 0)
                    {
                        // Création d'une Nouvelle Soudure
                        Soudure = new SoudureSQL { uuid = Guid.NewGuid().ToString(), Date_soudure = DateTime.Now };
                        // The mode sets the title prefix and decides whether the datamatrix
                        // parameter is read.
                        Soudure.Mode_soudage = parameters.GetValue<string>("mode_soudage");
                        Soudure.User_id = ALROLIN_Client.user_id;
                        Soudure.User_name = ALROLIN_Client.user_name;
                        Soudure.Identification_soudure = ALROLIN_Client.Get_CurrentUser().Poincon;
                        if (Soudure.Mode_soudage == "SA")
                        {
                            // Optional; a null or empty value leaves Charge and
                            // IdentificationCharge as they are.
                            string dma = parameters.GetValue<string>("datamatrix");
                            if (!String.IsNullOrEmpty(dma))
                            {
                                IdentificationCharge = App.DecodeDataMatrix.DecryptDataMatrix(dma);
                                Soudure.Charge = dma;
                            }
                        }
                    }
                    else
                    {
                        // Modification d'un enregistrement
                        var search = ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Id == curindex);
                        // If no row matches, Soudure keeps its current value and no photo is
                        // loaded.
                        if (search.Count() > 0)
                        {
                            Soudure = search.First();

                            // Id 0 counts as no chantier; a chantier that is now closed is absent
                            // from ListOfChantier and yields null.
                            if (Soudure.Par_chantier_id != 0)
                            {
                                ChantierSelect = ListOfChantier.Where(chantier => chantier.Id == Soudure.Par_chantier_id).FirstOrDefault();
                            }
                            Photo = DataIOHelper.get_photo(Soudure.uuid);
                        }
                    }
                    // Decodes the stored codes for both new and loaded records, so a new SA record
                    // with a datamatrix is decoded a second time here; the check skips only an
                    // empty string.
                    if (Soudure.Charge != "")
                    {
                        IdentificationCharge = App.DecodeDataMatrix.DecryptDataMatrix(Soudure.Charge);
                    }
                    if (Soudure.Moule != "")
                    {
                        IdentificationMoule = App.DecodeDataMatrix.DecryptDataMatrix(Soudure.Moule);
                    }
                    // Runs for loaded records too, so the current user's name replaces the stored
                    // one and is written on the next save.
                    Soudure.User_name = ALROLIN_Client.user_name;
                    // For example, mode SE and user name X give the title "SE - X".
                    Title = String.Format("{0} - {1}", Soudure.Mode_soudage, Soudure.User_name);
                    UserDialogs.Instance.HideLoading();

                });
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
            }
        }

        private async void FlashCode_Execute(string obj)
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();

            try
            {
                // Scan returns null when the user backs out, in which case nothing changes.
                var result = await scanner.Scan();

                if (result != null)
                {
                    // Any parameter other than "charge" or "moule" leaves both codes untouched.
                    switch (obj)
                    {
                        case "charge":
                            IdentificationCharge = App.DecodeDataMatrix.DecryptDataMatrix(result.Text);
                            // An unreadable code makes IdentificationCharge null and clears Charge
                            // to an empty string, so a failed scan removes the previous code.
                            if (IdentificationCharge != null)
                            {
                                Soudure.Charge = result.Text;
                            }
                            else
                            {
                                Soudure.Charge = "";
                            }
                            break;
                        case "moule":
                            IdentificationMoule = App.DecodeDataMatrix.DecryptDataMatrix(result.Text);
                            // Same rule for Moule: a failed decode stores an empty string.
                            if (IdentificationMoule != null)
                            {
                                Soudure.Moule = result.Text;
                            }
                            else
                            {
                                Soudure.Moule = "";
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
            }
        }





    }
}
