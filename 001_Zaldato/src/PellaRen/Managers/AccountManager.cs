using System;

namespace PellaRen.Managers
{
    /// <summary>
    /// The signed-on account. A sign-on after a sign-off (or the first one) is the initial
    /// sign-on; a sign-on while already signed on, as after a reconnect, is not.
    /// </summary>
    internal class AccountManager
    {
        public event EventHandler<EventArg<SignOnData>> SignedOn;

        public event EventHandler SignedOff;

        public bool IsSignedOn { get; private set; }

        /// <summary>
        /// The signed-on user's id.
        /// </summary>
        public string Buid { get; private set; }

        public void SignOn(string buid)
        {
            bool initial = !IsSignedOn;
            Buid = buid;
            IsSignedOn = true;
            SignedOn?.Invoke(this, new EventArg<SignOnData>(new SignOnData(initial)));
        }

        public void SignOff()
        {
            IsSignedOn = false;
            SignedOff?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SignOnData
    {
        public SignOnData(bool isInitialSignOn)
        {
            IsInitialSignOn = isInitialSignOn;
        }

        public bool IsInitialSignOn { get; }
    }
}
