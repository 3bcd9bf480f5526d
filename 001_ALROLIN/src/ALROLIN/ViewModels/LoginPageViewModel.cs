/*
 * Backs the login page. The Login command checks that both fields were filled, looks the trimmed
 * e-mail up in the UserSQL table of ALROLIN_Client.db and verifies the password against the stored
 * bcrypt hash. On success it stores the user's id, name, e-mail and typed password in static
 * fields of ALROLIN_Client and App. It then navigates to MainPage as the new root, passing the
 * name under "username". Each failure shows an alert and leaves the page as it is.
 */
using ALROLIN.Models;
using Prism.Commands;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace ALROLIN.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        public DelegateCommand Login { get; private set; }

        private string _email = "";
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        private string _password = "";
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public LoginPageViewModel(INavigationService navigationService)
         : base(navigationService)
        {
            Title = "Identification";
            Login = new DelegateCommand(Login_Execute);
        }

        private async void Login_Execute()
        {
            // An e-mail of only spaces counts as empty, but a password of spaces passes, since the
            // password is only tested for emptiness.
            if (String.IsNullOrWhiteSpace(Email) || String.IsNullOrEmpty(Password))
            {
                await Application.Current.MainPage.DisplayAlert("Identification", "Veuillez saisir votre e-mail et votre mot de passe.", "OK");
                return;
            }

            string email = Email.Trim();
            UserSQL user = ALROLIN_Client.db.Table<UserSQL>().Where(u => u.EMail == email).FirstOrDefault();
            // An unknown e-mail and a wrong password give the same message.
            if (user == null || !BCrypt.Net.BCrypt.Verify(Password, user.encrypted_password))
            {
                await Application.Current.MainPage.DisplayAlert("Identification", "E-mail ou mot de passe incorrect.", "OK");
                return;
            }

            ALROLIN_Client.user_id = user.Id;
            ALROLIN_Client.user_name = String.Format("{0} {1}", user.Prenom, user.Nom);
            ALROLIN_Client.useremail = user.EMail;
            ALROLIN_Client.userpassword = Password;
            App.UserName = ALROLIN_Client.user_name;

            NavigationParameters param = new NavigationParameters();
            param.Add("username", App.UserName);
            await NavigationService.NavigateAsync("/NavigationPage/MainPage", param);
        }
    }
}
