/*
 * Routes each incoming network request by its communication version and keeps a queue of commands
 * the server wants clients to run. Invalid requests are answered at once, versions 5 to 9 are told
 * to update, and 10 to 12 go to one lazily created RequestTranslator_v7 whose events are relayed
 * through this class. Server commands are queued by SendServerCommand, offered to a client through
 * HandleServerCommand, and removed when ServerCommandAnswered reports the matching ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaMonkey_Remote_Library.Communication.Network;
using MediaMonkey_Remote_Library.MediaMonkey;
using NLog;

namespace MediaMonkey_Remote_Library.Communication.Translators
{
    public class RequestTranslator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private RequestTranslator_v7 _reqTrans7;
        private readonly Controller _controller;
        
        public event EmptyEventHandler AccessViolationExceptionOccured;
        public delegate void EmptyEventHandler();

        public event Action<JsonNetworkResponse> CommandOverride;

        private readonly List<ServerCommandHandler> _serverCommandQueue = new List<ServerCommandHandler>();

        public RequestTranslator(Controller controller)
        {
            _controller = controller;
        }
        
        public void Translate(NetworkRequest req)
        {
            logger.Debug("Got request: " + req);
            if (!req.Valid)
            {
                switch (req.Command)
                {
                    // Cover requests that fail validation are answered as out of date, quoting the
                    // request's own version, rather than as invalid.
                    case Commands.LoadAlbumCover:
                    case Commands.LoadFolderCover:
                        logger.Warn("Request invalid; too old.");
                        req.ReplyClientOutOfDate(req.CommunicationVersion);
                        break;
                    default:
                        logger.Warn("Request invalid.");
                        req.ReplyInvalid();
                        break;

                }
                return;
            }

            switch (req.CommunicationVersion)
            {
                //old versions are not compatible anymore
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    // Out-of-date clients are sent version 0, and the request still goes on to the
                    // Finished check below.
                    req.ReplyClientOutOfDate(0);
                    break;
                
                //current versions are 10 to 12
                case 10:
                case 11:
                case 12:
                    if (_reqTrans7 == null)
                    {
                        _reqTrans7 = new RequestTranslator_v7(_controller);
                        _reqTrans7.AccessViolationExceptionOccured += OnAccessViolationExceptionOccured;

                        // Relaying is hooked up only if CommandOverride has a subscriber when the
                        // inner translator is created; once hooked, each relay calls whatever
                        // subscribers the event has at that time.
                        if (CommandOverride != null)
                        {
                            _reqTrans7.CommandOverride += (s) => { CommandOverride(s); };
                        }
                    }


                    _reqTrans7.Translate(req);
                    break;

                default:
                    logger.Warn("Request invalid (default).");
                    // Returns directly, so this reply skips the Finished check.
                    req.ReplyInvalid("Too old server. Please update it.");
                    return;
            }

            try
            {
                // Catches any path that left the request without a reply, so the client still gets
                // an answer.
                if (!req.Finished)
                {
                    req.ReplyError("Unknown error; translators didn't finish request.");
                }
            }

            catch (Exception ex)
            {
                logger.Error(ex, "Critical error while replying.");
            }

        }

        public void OnAccessViolationExceptionOccured()
        {
            if (AccessViolationExceptionOccured != null)
            {
                AccessViolationExceptionOccured();
            }
        }

        public void SendServerCommand(ServerCommandHandler scmd)
        {
            _serverCommandQueue.Add(scmd);
        }

        public void ServerCommandAnswered(string scid, NetworkRequest req)
        {
            // Answers with an unknown ID are ignored; with duplicate IDs only the first queued
            // match is removed and called back.
            var scmd = _serverCommandQueue.FirstOrDefault((p) => p.ID == scid);
            if(scmd != null)
            {
                _serverCommandQueue.Remove(scmd);
                if (scmd.Callback != null)
                {
                    scmd.Callback(req);
                }
            }
        }

        public void HandleServerCommand(JsonNetworkResponse resp)
        {
            // Offers only the oldest queued command and leaves it queued, so it is offered again
            // with each response until ServerCommandAnswered removes it.
            var cmd = _serverCommandQueue.FirstOrDefault();

            if (cmd != null)
            {
                resp.AskForData(cmd.Command, cmd.ID);
            }
        }
    }
}
