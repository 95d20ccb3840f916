/*
 * Signs the user in and reports the result through LoginStatus. Login subscribes OnLogin to the
 * data layer's LoggedIn event and starts the sign-in. Its callback stores the user id on success,
 * or turns the error into a LoginState. OnLogin fetches the user's profile; with exactly one
 * result it sets the current user and id and starts the lock screen agent. UnwireEventHandlers
 * removes the subscription.
 */
#region

using System;
using System.Collections.Generic;
using Facebook.Api;
using Facebook.Common;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;

#endregion

namespace Facebook.ViewModels
{
    public class LoginVm : LoadableViewModel
    {
        /// <summary>
        /// A plain property; views learn of changes only from the explicit RaisePropertyChanged
        /// calls.
        /// </summary>
        public LoginState LoginStatus { get; set; }

        public override void Load(bool isRefresh)
        {
        }

        public override void UnwireEventHandlers()
        {
            FacebookData.Current.LoggedIn -= OnLogin;
        }

        public void Login(String email, String passwordOrSmsCode)
        {
            IsLoading = true;

            // Removing before adding keeps exactly one subscription when Login is called
            // repeatedly.
            FacebookData.Current.LoggedIn -= OnLogin;
            FacebookData.Current.LoggedIn += OnLogin;

            FacebookData.Current.Login(email, passwordOrSmsCode, true, ex =>
            {
                IsLoading = false;

                if (ex == null)
                {
                    // Success returns before the notification at the end of the callback.
                    IsoStorageFileExtensions.SetApplicationSettingsValue("LastLoggedInUserId", FacebookData.Current.AppSettings.CurrentUserId);
                    LoginStatus = LoginState.Success;
                    return;
                }
                else if (ex is FacebookRestException)
                {
                    var exception = ex as FacebookRestException;

                    // Only codes 407, 405 and 406 have their own states; any other REST error code
                    // counts as incorrect credentials.
                    switch (exception.ErrorCode)
                    {
                        case "407":
                            LoginStatus = LoginState.AccountNeedsConfirming;
                            break;
                        case "405":
                            LoginStatus = LoginState.LocationVerificationNeeded;
                            break;
                        case "406":
                            LoginStatus = LoginState.MachineApprovalNeeded;
                            break;
                        default:
                            LoginStatus = LoginState.IncorrectCredentials;
                            break;
                    }
                }
                else
                {
                    // Failures other than REST errors are logged.
                    LoginStatus = LoginState.Unknown;
                    Log.Write(ex.ToString());
                }

                RaisePropertyChanged(() => LoginStatus);
            });
        }

        private void OnLogin(object sender, LoginEventArgs e)
        {
            FacebookData.Current.Query(FqlQueries.GetUserInfo(e.UserId), (List<User> user, Exception error) =>
            {
                // Anything but exactly one user, such as an empty list, is treated as a failure.
                if (error == null && user != null && user.Count == 1)
                {
                    CurrentUser = user[0];
                    LoggedInUserId = e.UserId;
                    // The returned task is not awaited.
                    LockScreenAgentHelper.StartAgent(false, false, false);
                }
                else
                {
                    LoginStatus = LoginState.Unknown;
                    if (error != null)
                        Log.Write(error.ToString());
                }

                RaisePropertyChanged(() => LoginStatus);
            }
                );
        }
    }
}
