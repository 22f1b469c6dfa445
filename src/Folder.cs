namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// Summary description for Folder.
    /// </summary>
    public class Folder : ItemBase
    {
        #region private property
        /// <summary>
        /// Set only through the internal constructor, with isNew true from Create.
        /// </summary>
        private bool _FolderNeedsCreation = false;
        #endregion

        #region public properties
        /// <summary>
        /// Gets a value indicating whether [folder needs creation].
        /// </summary>
        /// <value><c>true</c> if [folder needs creation]; otherwise, <c>false</c>.</value>
        public bool FolderNeedsCreation
        {
            get { return _FolderNeedsCreation; }
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Creates a new instance of <see cref="Folder"/> in the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>A new <see cref="Folder"/> instance.</returns>
        public static Folder Create (string path, Connection connection)
        {
            // Nothing is sent to the server here; the folder is only marked as needing creation.
            return new Folder(path, connection, true, new string[0]);
        }
        #endregion

        #region construtors
        /// <summary>
        /// Summary description for Folder.
        /// </summary>
        public Folder(string path, Connection connection, params string[] propertiesToLoad) :
            this(path, connection, false, propertiesToLoad)
        {
        }

        /// <summary>
        /// Base constructor runs first, so Url is already set when the flag is stored.
        /// </summary>
        internal Folder(string path, Connection connection, bool isNew, params string[] propertiesToLoad) :
            base(path, connection, propertiesToLoad)
        {
            _FolderNeedsCreation = isNew;
        }
        #endregion

        #region public methods
        /// <summary>
        ///  Searches a <see cref="Folder"/>.
        /// </summary>
        /// <param name="propertiesToLoad">An array of property names to load from the Exchange server. The default is null. </param>
        /// <returns> A <see cref="Searcher"/> instance. </returns>
        public Searcher Search(params string[] propertiesToLoad)
        {
            // The search runs under this folder's URL with the given connection.
            return new Searcher(Url, this.Connection, propertiesToLoad);
        }
        #endregion
    }
}
