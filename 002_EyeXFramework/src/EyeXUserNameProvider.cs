namespace EyeXFramework
{
    using System;

    using global::Tobii.GazeViewer.Common;

    using TobiiDynavox.SharedComponents.Extensions;

    /// <summary>
    /// Reports the active user profile name and passes on changes to it.
    /// </summary>
    public class EyeXUserNameProvider : IUserNameProvider
    {
        private readonly EyeXHost _host;

        public EyeXUserNameProvider(EyeXHost host)
        {
            this._host = host;
            // Forwards each profile-name change to subscribers; an invalid name is passed on as an
            // empty string, as CurrentUserName reports it.
            this._host.UserProfileNameChanged += (sender, value) => this.CurrentUserNameChanged.Raise(sender, new CurrentUserNameChangedEventArgs(value.IsValid ? value.Value : string.Empty));
        }

        public event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;

        public string CurrentUserName
        {
            get
            {
                if (!this._host.UserProfileName.IsValid)
                {
                    // An invalid profile name is reported as an empty string rather than null.
                    return string.Empty;
                }

                return this._host.UserProfileName.Value;
            }
        }
    }
}
