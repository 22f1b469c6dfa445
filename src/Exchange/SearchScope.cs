namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// The numeric values follow the stated order 0 to 3; code that stores or sends them as numbers
    /// depends on these exact values.
    /// </summary>
    public enum SearchScope
    {

        //SHALLOW_TRAVERSAL 
        //Specifies that a SEARCH is performed only on the immediate collection resources. 
        //This is a shallow search of the given scope. Only immediate child resources are included in the result set. 
        //Default value for a simple NTSEARCH request if no Scope element is present. 
        //The actual result set of this search generally depends upon the folder being searched. For example, by default, 
        //using a shallow traversal on the public folders page returns immediate nonmessage folders but not the
        //messages in those folders, whereas a shallow traversal on the Inbox returns only messages. 
        Shallow = 0,
        
        //DEEP_TRAVERSAL 
        //Specifies that a SEARCH should be performed on the collection resource and its child collection resources only. 
        //A deep traversal retrieves only conformant child resources. Folder hierarchies that cross store boundaries are 
        //not traversed, nor are previous or future versions of any resource included.
        Deep = 1,

        //An HTTP SEARCH request with Scope element Depth: Hierarchical BASE HREF="/" searches for all resources 
        //with the criteria provided by the WHERE element. The results of the above search request would be all folders 
        //at the Bar level. Depth: Hierarchical say, searches for all folders in Bar. Outlook searches are dependent 
        //on one of these forms when user does a search. 
        Hierarchical = 2,

        /// <summary>
        /// The only scope without a description; its meaning rests on the code that consumes it.
        /// </summary>
        SoftDeleted = 3
    }
}
