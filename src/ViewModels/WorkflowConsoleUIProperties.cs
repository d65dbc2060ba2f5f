namespace Lannera.Afx.ViewModels
{
    /// <summary>
    /// WorkflowConsoleUIProperties.
    /// </summary>
    public class WorkflowConsoleUIProperties
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance can save.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can save; otherwise, <c>false</c>.
        /// </value>
        public bool canSave { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can delete.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can delete; otherwise, <c>false</c>.
        /// </value>
        public bool canDelete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can print.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can print; otherwise, <c>false</c>.
        /// </value>
        public bool canPrint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can submit.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can submit; otherwise, <c>false</c>.
        /// </value>
        public bool canSubmit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can approve reject.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can approve reject; otherwise, <c>false</c>.
        /// </value>
        public bool canApproveReject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can request correction.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can request correction; otherwise, <c>false</c>.
        /// </value>
        public bool canRequestCorrection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can escalate.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can escalate; otherwise, <c>false</c>.
        /// </value>
        public bool canEscalate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can send escalation back.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can send escalation back; otherwise, <c>false</c>.
        /// </value>
        public bool canSendEscalationBack { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can add comment.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can add comment; otherwise, <c>false</c>.
        /// </value>
        public bool canAddComment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can upload document.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can upload document; otherwise, <c>false</c>.
        /// </value>
        public bool canUploadDocument { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view documents.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can view documents; otherwise, <c>false</c>.
        /// </value>
        public bool canViewDocuments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view comments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can view comments; otherwise, <c>false</c>.
        /// </value>
        public bool canViewComments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view tasks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can view tasks; otherwise, <c>false</c>.
        /// </value>
        public bool canViewTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can reassign tasks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can reassign tasks; otherwise, <c>false</c>.
        /// </value>
        public bool canReAssignTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view correspondence.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can view correspondence; otherwise, <c>false</c>.
        /// </value>
        public bool canViewCorrespondence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view queries.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can view queries; otherwise, <c>false</c>.
        /// </value>
        public bool canViewQueries { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can view route indicator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can view route indicator; otherwise, <c>false</c>.
        /// </value>
        public bool canViewRouteIndicator { get; set; }
    }
}
