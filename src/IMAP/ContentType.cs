namespace talnerex.SPS.MailServers.IMAP
{
    /// <summary>
    /// Тип содержимого в сообщении    
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// В тексте сообщения содержится текст в кодировке отличной от текста в тегах HTML
        /// </summary>
        Text =  0,
        /// <summary>
        /// В тексте сообщения содержится текст как часть HTML разметки
        /// </summary>
        HTML = 1,
        /// <summary>
        /// Тип сообщения не определен
        /// </summary>
        Unknown = 2
    }
}
