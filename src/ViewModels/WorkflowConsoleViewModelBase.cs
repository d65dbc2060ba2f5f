namespace Lannera.Afx.ViewModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Base class containing common properies for all console ViewModels. ViewModels of modules that integrate
    /// with the Lannera Workflow Management engine should inherit from this class in order to take advantage of
    /// the workflow console features
    /// </summary>
    public class WorkflowConsoleViewModelBase
    {
        /// <summary>
        /// Gets or sets the name of the controller of the dashboard of this module
        /// </summary>
        public string DashboardControllerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the current controller
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// Gets or sets the id of the authenticated user
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// Gets or sets the id's of all the roles that the authenticated user has been assigned
        /// </summary>
        public IEnumerable<int> UserRoles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the authenticated user has the Administrator role
        /// </summary>
        public bool UserIsAdmin { get; set; }

        /// <summary>
        /// Gets or sets the Id of the entity to associate with this workflow
        /// </summary>
        public long EntityID { get; set; }

        /// <summary>
        /// Gets or sets the unique key of the entity to associate with this workflow;
        /// this always takes precedence over EntityID
        /// </summary>
        public string EntityKey { get; set; }

        /// <summary>
        /// Gets or sets the id of the current item being processed
        /// </summary>
        public long ItemID { get; set; }

        /// <summary>
        /// Gets or sets the workflow id to retrieve the defined workflow template. This is not necessary if you
        /// provide the WorkflowInstance object, since any related workflow element would already be loaded by EF in
        /// that case.
        /// </summary>
        public long WorkflowID { get; set; }

        /// <summary>
        /// Gets or sets the id of the DMS (document store location) to use when storing documents related to this
        /// transaction item
        /// </summary>
        public long DocumentStoreLocationID { get; set; }

        /// <summary>
        /// Gets or sets the user displayable workflow name to use in activity-related notifications (e-mails, SMSes) and
        /// the console; set this explicitly ONLY if you don't like to use the DEFAULT Workflow.FriendlyName
        /// </summary>
        public string WorkflowFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the actual workflow template object; this will be automatically populated after querying using
        /// the value in WorkflowID
        /// </summary>
        public object WorkflowTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template object containing existing default values to use in populating new task 
        /// assignments; if this is left null but WorkflowTemplate is available, use WorkflowTemplate.Body instead
        /// </summary>
        public object WorkflowTemplateDefaults { get; set; }

        /// <summary>
        /// Gets or sets the instance of this workflow (that has been saved into the database), please set this any time
        /// you're processing the transaction item
        /// </summary>
        public object WorkflowInstance { get; set; }

        /// <summary>
        /// Gets or sets an instance of the current route assigned to handle this workflow and generation of tasks
        /// </summary>
        public object WorkflowInstanceRoute { get; set; }

        /// <summary>
        /// Gets or sets an anonymous collection object containing the result of requested FormChecklist rules execution
        /// </summary>
        public object FormChecklistResults { get; set; }

        /// <summary>
        /// Gets or sets an anonymous object containing data that may be needed further down the execution process; the
        /// storage format must be pre-arranged; usually the None value is used, for which the Value.data has to be 
        /// defined
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets an anonymous collection object containing all the lookup lists for the current module
        /// </summary>
        public object Lookups { get; set; }

        /// <summary>
        /// Gets or sets an object containing flags that we can pass to a View for showing and hiding UI elements on the
        /// console screen
        /// </summary>
        public WorkflowConsoleUIProperties Ui { get; set; }
    }
}
