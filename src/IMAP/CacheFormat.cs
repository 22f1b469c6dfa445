namespace talnerex.SPS.MailServers.IMAP
{
    /// <summary>
    /// Кодировка для сохранения кеша структуры папок
    /// </summary>
    public enum CacheFormat
    {
        /// <summary>
        /// Values are implicit, XML = 0 and Binary = 1; adding a member before these shifts the
        /// stored numbers.
        /// </summary>
        XML, 
        Binary
    }
}
