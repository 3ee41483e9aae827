/*
 * Hands each incoming request to the shared translator on a worker thread while holding a lock on
 * this server, so one server handles one request at a time. The caller polls every 100 ms and
 * aborts the worker after 60 seconds. A timeout gets an error reply unless the request already
 * finished.
 */
using MediaMonkey_Remote_Library.Communication.Network;
using NLog;
using System;
using System.Threading;

namespace MediaMonkey_Remote_Library.Communication.Server
{
    public abstract class AServer
    {
        #region Private Fields

        private static Logger logger = LogManager.GetCurrentClassLogger();
    
        #endregion Private Fields

        #region Protected Methods

        public abstract void Kill();

        protected AServer()
        {
        }

        protected void OnRequestReceived(ISource source, NetworkRequest req)
        {
            // Stamped before taking the lock, so the check below measures how long the request
            // waited behind an earlier one.
            req.ReceptionTime = DateTime.Now;
            lock (this)
            {
                if (req.NeedsNoReply)
                {
                    // A request that needs no reply is dropped if it waited more than 50 ms for
                    // the lock, so a stale quick command is not run late.
                    if (DateTime.Now.Subtract(req.ReceptionTime).TotalMilliseconds > 50)
                    {
                        logger.Warn("Dropped quick command due to timeout.");
                        return;
                    }
                }
                logger.Debug("Got from " + req.Source + ": " + req);
                MMRS.Instance.Stats.LastCommand = DateTime.Now;
                MMRS.Instance.Stats.BytesReceived += req.RequestLength;
                DateTime startTime = DateTime.Now;
                Thread t = new Thread(() =>
                {
                    req.Source = source;
                    MMRS.Instance.Translator.Translate(req);
                    logger.Debug("Finished handling command after " + DateTime.Now.Subtract(startTime).TotalMilliseconds + " ms.");
                });
                t.Start();

                while (t.IsAlive)
                {
                    Thread.Sleep(100);
                    if (DateTime.Now.Subtract(startTime).TotalSeconds > 60)
                    {
                        logger.Warn("KILLED command after " + DateTime.Now.Subtract(startTime).TotalMilliseconds + " ms.");
                        t.Abort();
                        // A command that already sent its reply is left as is; otherwise the
                        // client gets the timeout error.
                        if (req.Finished)
                        {
                            break;
                        }
                        req.ReplyError("Command timeout error!");
                        return;
                    }
                }
            }
        }

        #endregion Protected Methods
    }
}
