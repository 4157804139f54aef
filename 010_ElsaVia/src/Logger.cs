/*
 * Forwards log text to an ILogWriter supplied through Initialize, using the
 * ThreadQueueBase<string> base: LogText passes strings to Append, and OnProcess writes each string
 * it receives to the writer when one is set, dropping it otherwise.
 */
using System;
using static ElsaVia.Utils;
using kwTallaLio64ProxyInterop;

namespace ElsaVia
{
    class Logger: ThreadQueueBase<string> ,IDisposable 
    {
        private ILogWriter m_logger = null;


        public Logger()
        {
        }
       
        protected override void OnProcess(string _str)
        {
            if (!object.ReferenceEquals(null, m_logger))
            {
                m_logger.LogText(_str);
            }
        }

        public void Initialize(string _name,object pLogger)
        {
            try
            {
                // If pLogger is not an ILogWriter the cast yields null and the next call throws;
                // the catch then leaves m_logger null and the thread is never started.
                m_logger = pLogger as ILogWriter;
                m_logger.Initialize("TSSupplier", _name);
                Name = "LOGGER";
                StartThread(); 
            }
            catch(Exception)
            {
                m_logger = null;
            }
        }

        public bool Exist()
        {
            if (m_logger == null)
                return false;

            return true;
        }


        public void LogText(string _str)
        {
            Append(_str);
        }


        #region IDisposable Members

        public void Dispose()
        {
            try {
                // The worker thread is ended before the writer is released, and any exception
                // during either step is swallowed.
                EndThread();
                if (!object.ReferenceEquals(null, m_logger))
                {
                    Utils.ReleaseComRef<ILogWriter>(ref m_logger);
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
