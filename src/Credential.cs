namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Defines the credentials to use on authentication.
    /// </summary>
    public class Credential
    {
        /// <summary>
        /// Never null after construction; the setters, however, accept null.
        /// </summary>
        private string _Username;
        private string _Password;
        private AuthenticationType _AuthenticationType;
        
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        /// <summary>
        /// Gets or sets the type of the authentication.
        /// </summary>
        /// <value>The type of the authentication.</value>
        public AuthenticationType AuthenticationType
        {
            get { return _AuthenticationType; }
            set { _AuthenticationType = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        public Credential()
            : this(null, null, AuthenticationType.Ntlm)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="authenticationType">Type of the authentication.</param>
        public Credential(string username, string password, AuthenticationType authenticationType)
        {
            // Null is turned into an empty string so later IndexOf and UrlEncode calls on these
            // values do not fail.
            _Username = username ?? "";
            _Password = password ?? "";
            // Ntlm is the default when the parameterless constructor is used.
            _AuthenticationType = authenticationType;
        }
    }
}
