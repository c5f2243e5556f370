namespace WixInstallBA
{
    /// <summary>
    /// The state of the bundle, and the state a feature ended in.
    /// </summary>
    public enum InstallState
    {
        /// <summary>
        /// Detection runs.
        /// </summary>
        Initializing,

        /// <summary>
        /// The bundle is not installed; a feature is not installed.
        /// </summary>
        NotPresent,

        /// <summary>
        /// The bundle is installed; a feature was applied.
        /// </summary>
        Installed,

        /// <summary>
        /// The planned action was applied.
        /// </summary>
        Applied,

        /// <summary>
        /// Detect, plan or apply failed.
        /// </summary>
        Error,

        /// <summary>
        /// A feature that failed while it was to be removed.
        /// </summary>
        Absent,

        /// <summary>
        /// A feature that failed while it was to be installed locally.
        /// </summary>
        Local,

        /// <summary>
        /// A feature that failed while it was to run from its source.
        /// </summary>
        Source,
    }

    /// <summary>
    /// The check state of a feature in the feature tree.
    /// </summary>
    public enum FeatureTreeNodeState
    {
        /// <summary>
        /// The feature and all its children are checked.
        /// </summary>
        Checked,

        /// <summary>
        /// The feature is unchecked.
        /// </summary>
        Unchecked,

        /// <summary>
        /// The feature is checked and some of its children are not.
        /// </summary>
        Mix,

        /// <summary>
        /// Same as <see cref="Checked"/>.
        /// </summary>
        Installed = Checked,

        /// <summary>
        /// Same as <see cref="Mix"/>.
        /// </summary>
        Advertised = Mix,

        /// <summary>
        /// Same as <see cref="Unchecked"/>.
        /// </summary>
        NotPresent = Unchecked,
    }

    /// <summary>
    /// How the user ended the running applications page.
    /// </summary>
    public enum RunningAppResult
    {
        /// <summary>
        /// The applications were closed.
        /// </summary>
        Completed,

        /// <summary>
        /// The user cancelled the setup.
        /// </summary>
        Cancelled,
    }
}
