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
            // Forwards each profile-name change, including its value as reported, to subscribers.
            this._host.UserProfileNameChanged += (sender, value) => this.CurrentUserNameChanged.Raise(sender, new CurrentUserNameChangedEventArgs(value.Value));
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
