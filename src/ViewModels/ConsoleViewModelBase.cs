namespace Lannera.Afx.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Lannera.Afx.Security;

    /// <summary>
    /// Base class containing common properies for all console ViewModels. ViewModels for the Workflow Console and the
    /// Document Management System console should inherit from this class in order to piggyback on the common features.
    /// </summary>
    public class ConsoleViewModelBase
    {
        /// <summary>
        /// Gets or sets the name of the current controller
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// Gets or sets the id of the authenticated user
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// Gets or sets the profile of the authenticated user
        /// </summary>
        public UserProfile Profile { get; set; }

        /// <summary>
        /// Gets or sets the id's of all the roles that the authenticated user has been assigned
        /// </summary>
        public IEnumerable<int> UserRoles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the authenticated user has the Administrator role
        /// </summary>
        public bool UserIsAdmin { get; set; }

        /// <summary>
        /// Gets or sets an anonymous collection object containing the result of requested FormChecklist rules execution
        /// </summary>
        public object FormChecklistResults { get; set; }

        /// <summary>
        /// Gets or sets an anonymous collection object containing all the lookup lists for the current module
        /// </summary>
        public object Lookups { get; set; }

        /// <summary>
        /// Gets or sets a collection of some container object used to store a collection of objects that the user
        /// requested, eg QueueDto. Use this object type property to store work item queues
        /// </summary>
        public IEnumerable<object> DataList { get; set; }

        /// <summary>
        /// Gets or sets the default model object that will be used on the initial loading of a form
        /// </summary>
        public object DefaultModel { get; set; }

        /// <summary>
        /// Gets or sets the page number to use in retrieving a set of data, usually used in conjuction with
        /// DatalistCount
        /// </summary>
        public int? PageNumber { get; set; }

        /// <summary>
        /// Gets or sets the data list count, in order to support server-side paging
        /// </summary>
        public int DataListCount { get; set; }
    }
}
