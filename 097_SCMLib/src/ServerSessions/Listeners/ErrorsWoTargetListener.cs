/*
 * Forwards each error to another listener as a HealthLogError, using event id 2006 for warnings
 * and 2007 for every other severity.
 */
namespace SCMLib.ServerSessions.Listeners
{
    class ErrorsWoTargetListener: IErrorListener
    {
        IErrorListener el;
        public ErrorsWoTargetListener(IErrorListener el)
        {
            this.el = el;
        }

        #region IErrorListener Members

        public void Add(Error err)
        {
            this.el.Add(new HealthLogError(err.Severity == SeverityLevel.Warning ? 2006 : 2007, err));
        }

        #endregion
    }
}
