/*
 * Drives the page that creates or edits one MeulageSQL record in the local ALROLIN_Client.db
 * database. OnNavigatedTo reads the "curindex" navigation parameter. A negative value builds a new
 * record with a fresh uuid; any other value loads the row with that Id. The value is kept in
 * curindex, which later decides between Insert and InsertOrReplace when saving. The photo commands
 * write or delete the picture through DataIOHelper, keyed by the record's uuid, as soon as they
 * run and separately from saving. Saving validates the form, publishes the record as
 * ALROLIN_Client.curmeulageSQL and navigates back; a record whose Flag_sent is true is only closed
 * and not written to the database here.
 */
using ALROLIN.Helpers;
using ALROLIN.Models;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ALROLIN.Views;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ALROLIN.ViewModels
{
    public class MeulagePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Negative means the record is new and has no row yet; otherwise it holds the Id from the
        /// "curindex" parameter, or the value Insert returned on a first save.
        /// </summary>
        int curindex = -1;

        public DelegateCommand TakePhoto { get; set; }
        public DelegateCommand PickPhoto { get; set; }
        public DelegateCommand DelPhoto { get; set; }
        public DelegateCommand SaveMeulage { get; private set; }
        public DelegateCommand Close { get; private set; }
        public DelegateCommand Cancel { get; private set; }


        private ObservableCollection<ChantierSQL> _listOfChantier = new ObservableCollection<ChantierSQL>();
        /// <summary>
        /// Filled in OnNavigatedTo with only the chantiers whose Cloture is false, so a record
        /// pointing at a closed chantier finds no match here.
        /// </summary>
        public ObservableCollection<ChantierSQL> ListOfChantier
        {
            get { return _listOfChantier; }
            set { SetProperty(ref _listOfChantier, value); }
        }

        /// <summary>
        /// Each read returns a new collection of fixed choices; the same holds for the two lists
        /// below.
        /// </summary>
        public ObservableCollection<string> List_Mode { get { return new ObservableCollection<string> { "SE", "SA" }; } }
        public ObservableCollection<string> List_Procede { get { return new ObservableCollection<string> { "AP", "PLA", "PLI", "PLR", "SKV", "SRG", "SRG-N" }; } }

        public ObservableCollection<string> List_defaut_metallurgique { get { return new ObservableCollection<string> { "Aucun", "Autre", "Soufflures", "Inclusions de pâte à luter", "Inclusions de sable", "Retassures", "Inclusions de corridon", "Criques", "Bavures", "Crètes de coq", "Manque de métal", "Arrachement de métal à froid au patin", "Géométrique" }; } }

        private ChantierSQL chantierSelect;
        public ChantierSQL ChantierSelect
        {
            get { return chantierSelect; }
            // Copies the chosen chantier's Display and Id into the current Meulage, so Meulage
            // must already hold the record being edited when this is set, as OnNavigatedTo
            // ensures.
            set
            {
                SetProperty(ref chantierSelect, value);
                if (value != null)
                {
                    Meulage.Par_chantier = value.Display;
                    Meulage.Par_chantier_id = value.Id;
                }
            }
        }


        private MeulageSQL _meulage = new MeulageSQL();
        public MeulageSQL Meulage
        {
            get { return _meulage; }
            set { SetProperty(ref _meulage, value); }
        }


        /// <summary>
        /// Bound in-memory copy of the picture; the stored copy is handled by DataIOHelper under
        /// the record's uuid.
        /// </summary>
        private byte[] photo;

        public byte[] Photo
        {
            get { return photo; }
            set { SetProperty(ref photo, value); }
        }

        public MeulagePageViewModel(INavigationService navigationService)
         : base(navigationService)
        {
            TakePhoto = new DelegateCommand(TakePhoto_Execute);
            PickPhoto = new DelegateCommand(PickPhoto_Execute);
            DelPhoto = new DelegateCommand(DelPhoto_Execute);
            SaveMeulage = new DelegateCommand(SaveMeulage_Execute);
            Close = new DelegateCommand(Close_Execute);
            Cancel = new DelegateCommand(Cancel_Execute);
        }

        private void DelPhoto_Execute()
        {
            DataIOHelper.Delete_photo(Meulage.uuid);
            Photo = null;
        }

        private async void PickPhoto_Execute()
        {
            // Null when the user closes the picker without choosing, in which case nothing
            // changes.
            var result = await MediaPicker.PickPhotoAsync();
            if (result != null)
            {
                Photo = DataIOHelper.streamToByteArray(await result.OpenReadAsync());
                // Written immediately under the uuid, so the file exists whether or not the record
                // is saved afterwards.
                DataIOHelper.Write_photo(Meulage.uuid, Photo);
            }
        }

        private async void TakePhoto_Execute()
        {
            var result = await MediaPicker.CapturePhotoAsync();
            if (result != null)
            {
                Photo = DataIOHelper.streamToByteArray(await result.OpenReadAsync());
                DataIOHelper.Write_photo(Meulage.uuid, Photo);
            }
        }

        private async void SaveMeulage_Execute()
        {
            try
            {
                // A record already sent is not saved again; the button then behaves like Close.
                if (!Meulage.Flag_sent)
                {
                    App.ControlValid = true;
                    var List_NoValid = Meulage.FormulaireIsValid();
                    // An empty list means the form passes and the record is written.
                    if (List_NoValid.Count == 0)
                    {
                        // After a first Insert, curindex holds its result, so when that result is
                        // not negative a repeat save in the same visit replaces rather than
                        // inserts.
                        if (curindex >= 0)
                        {
                            ALROLIN_Client.db.InsertOrReplace(Meulage);
                        }
                        else
                        {
                            curindex = ALROLIN_Client.db.Insert(Meulage);
                        }

                        // Shares the saved record with other code through ALROLIN_Client before
                        // returning to the previous page.
                        ALROLIN_Client.curmeulageSQL = Meulage;
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        // Each missing field's TextUser goes on its own line of the alert;
                        // BeginInvokeOnMainThread does not wait, so the method returns before the
                        // alert is closed.
                        MainThread.BeginInvokeOnMainThread(
                        async () =>
                        {
                            string ListField = "";
                            foreach (var item in List_NoValid)
                            {
                                ListField += item.TextUser + Environment.NewLine;
                            }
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

        private async void Close_Execute()
        {
            // Sent records leave without a prompt; unsent ones go through the confirmation in
            // Cancel_Execute.
            if (Meulage.Flag_sent == true)
            {
                await NavigationService.GoBackAsync();
            }
            else
            {
                Cancel_Execute();
            }
        }

        private async void Cancel_Execute()
        {
            if (await Application.Current.MainPage.DisplayAlert("Confirmation", "Êtes-vous certain de vouloir annuler les modifications ?", "Oui", "Non"))
            {
                await NavigationService.GoBackAsync();
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // All loading runs inside the main-thread call, and any exception it throws
                // surfaces at this await and reaches the catch below.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    App.ControlValid = false;
                    ListOfChantier = new ObservableCollection<ChantierSQL>(ALROLIN_Client.db.Table<ChantierSQL>().Where(x => x.Cloture == false).ToList());

                    curindex = parameters.GetValue<int>("curindex");
                    if (curindex < 0)
                    {

                        // Création d'un Nouveau Meulage
                        Meulage = new MeulageSQL { uuid = Guid.NewGuid().ToString(), Date_meulage = DateTime.Now };

                        // Optional parameter; when present, LinkSoudureMeulage is given that index
                        // before the chantier lookup below, so a chantier Id it sets can be
                        // matched.
                        if (parameters.ContainsKey("curindexSoudure"))
                        {
                            var curindexSoudure = parameters.GetValue<int>("curindexSoudure");
                            Meulage.LinkSoudureMeulage(curindexSoudure);
                        }

                        // With no match, FirstOrDefault gives null and the setter changes nothing.
                        ChantierSelect = ListOfChantier.Where(chantier => chantier.Id == Meulage.Par_chantier_id).FirstOrDefault();
                        Meulage.User_id = ALROLIN_Client.user_id;
                        Meulage.User_name = ALROLIN_Client.user_name;
                        Meulage.Identification_soudure = ALROLIN_Client.Get_CurrentUser().Poincon;
                    }
                    else
                    {

                        // Modification d'un enregistrement
                        var search = ALROLIN_Client.db.Table<MeulageSQL>().Where(s => s.Id == curindex);
                        // If no row has that Id, Meulage keeps its current value and no photo is
                        // loaded.
                        if (search.Count() > 0)
                        {
                            Meulage = search.First();
                            if (Meulage.Par_chantier_id != 0)
                            {
                                ChantierSelect = ListOfChantier.Where(chantier => chantier.Id == Meulage.Par_chantier_id).FirstOrDefault();
                            }
                            Photo = DataIOHelper.get_photo(Meulage.uuid);
                        }
                    }


                    Title = String.Format("M - {0}", Meulage.User_name);
                    // Closes any loading indicator still showing; the catch does the same so it is
                    // not left open after an error.
                    UserDialogs.Instance.HideLoading();

                });
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Erreur !", ex.Message, "OK");
            }
        }

    }
}
