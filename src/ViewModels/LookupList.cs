namespace Lannera.Afx.ViewModels
{
    /// <summary>
    /// LookupList.
    /// </summary>
    public class LookupList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupList" /> class.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="list">The list object.</param>
        public LookupList(string listName, object list)
        {
            this.ListName = listName;
            this.List = list;
        }

        /// <summary>
        /// Gets or sets the name of the list.
        /// </summary>
        /// <value>The name of the list.</value>
        public string ListName { get; set; }
        
        /// <summary>
        /// Gets or sets the list object.
        /// </summary>
        /// <value>The list object.</value>
        public object List { get; set; }
    }
}
