namespace Torritix.Obviria.Logger.Appender
{
    using Layout;

    using log4net.Appender;

    using System;

    /// <summary>
    ///     Defines methods and properties to wrap <see cref="AppenderSkeleton" />.
    /// </summary>
    public abstract class LogAppender
    {
        #region Private and Protected Members

        /// <summary>
        ///     Instance of <see cref="LogFilterList" />.
        /// </summary>
        private LogFilterList _FilterList;

        /// <summary>
        ///     Returns underlying <see cref="AppenderSkeleton" />.
        /// </summary>
        internal abstract AppenderSkeleton BaseAppender { get; }

        #endregion

        #region Appender Properties

        /// <summary>
        ///     Gets a list of filter to filter incoming logging event.
        /// </summary>
        public LogFilterList FilterList
        {
            // Created on first access and cached, so every later read returns the same list bound
            // to BaseAppender.
            get { return _FilterList ?? (_FilterList = new LogFilterList(BaseAppender)); }
        }

        /// <summary>
        ///     Gets or sets layout to use when appending logging event.
        /// </summary>
        /// <value>layout to use when appending logging event.</value>
        /// <exception cref="ArgumentNullException">'value' is null</exception>
        /// <exception cref="InvalidOperationException">
        ///     The appender is already active and the new layout is of
        ///     a different type than the current layout.
        /// </exception>
        public LogLayout Layout
        {
            get { return LogLayout.Create(BaseAppender.Layout as log4net.Layout.LayoutSkeleton); }
            set
            {
                // The layout is assigned before OnLoad runs, so the layout is prepared only after
                // the appender already refers to it.
                BaseAppender.Layout = value.BaseLayout;
                value.OnLoad();
            }
        }

        #endregion

        internal LogAppender()
        { }

        /// <summary>
        ///     Loads the appender.
        /// </summary>
        internal virtual void OnLoad()
        {
            // log4net applies configuration changes only when ActivateOptions runs, so call this
            // after changing properties.
            BaseAppender.ActivateOptions();
        }

        /// <summary>
        ///     Creates an appender encapsulate input <paramref name="appenderSkeleton" />.
        /// </summary>
        /// <param name="appenderSkeleton"> Instance of <see cref="AppenderSkeleton" />.</param>
        /// <returns>Instance of <see cref="LogAppender" />.</returns>
        internal static LogAppender Create(AppenderSkeleton appenderSkeleton)
        {
            // The DebugAppender case is checked first; the FileAppender case also matches types
            // derived from it, such as the rolling appender, which is then wrapped as a plain
            // FileAppender.
            switch (appenderSkeleton)
            {
                case log4net.Appender.DebugAppender debugAppender:
                {
                    return new DebugAppender(debugAppender);
                }
                case Log4NetLib.Appender.FileAppender fileAppender:
                {
                    return new FileAppender(fileAppender);
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(appenderSkeleton));
                }
            }
        }
    }
}
