using System;
using System.Collections;

namespace Communication
{
    /// <summary>
    /// Summary description for ListeningThread.
    /// </summary>
    public partial class MessageHandler
    {
        /// <summary>
        /// Message queue
        /// </summary>
        public ArrayList outbox = new ArrayList();

        /// <summary>
        /// Message responses
        /// </summary>
        public ArrayList inbox = new ArrayList();

        /// <summary>
        /// Input message buffer
        /// </summary>
        protected string input_message = null;

        /// <summary>
        /// Number of responses received
        /// </summary>
        public ulong responsed_messages = 0;

        /// <summary>
        /// Ties a response to the outstanding command
        /// </summary>
        public TieResponseCommand_Ptr TieResponseCommand = null;

        /// <summary>
        /// Splits the input buffer into responses
        /// </summary>
        public SplitResponses_Ptr SplitResponses = null;

        /// <summary>
        /// The main listening thread for the port.  Read everything and fill up the input buffer.
        /// </summary>
        private EventHandler _listening_thread = null;

        /// <summary>
        /// The port status
        /// </summary>
        private bool _port_still_available = true;

        /// <summary>
        /// Matches up an input and output command to check
        /// that they are compatible.
        /// Part of the underlying message handler class.
        /// </summary>
        /// <param name="tieResponseCommand"></param>
        /// <param name="splitResponses"></param>
        public MessageHandler(CommInterface comm,
                              TieResponseCommand_Ptr tieResponseCommand,
                              SplitResponses_Ptr splitResponses)
        {
            this.comm = comm;

            input_message = "";

            // The delegate is kept in a field so Disconnect can unsubscribe the same instance.
            _listening_thread = new EventHandler(ListeningThread);
            comm.OnCommEvent += _listening_thread;

            // Input left over from before the handler existed is dropped so it cannot be matched
            // to the first command.
            comm.ClearInputBuffer();

            #region Split up responses
            TieResponseCommand = tieResponseCommand;

            SplitResponses = splitResponses;

            #endregion

            #region Timer
            /**
             * setup the timeout timer
             */
            msg_timer = new System.Timers.Timer(MESSAGE_TIMER_TICK_INTERVAL);
            // The timer ticks every 100 ms; all message timeouts are counted in these ticks.
            msg_timer.AutoReset = true;
            msg_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.MsgTimer);
            msg_timer.Enabled = true;
            msg_timer.Start();
            #endregion
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MessageHandler()
        {
            // Unhooks from comm and empties the queue when the object is collected.
            Disconnect();
        }

        /// <summary>
        /// Disconnect from the bus
        /// </summary>
        public void Disconnect()
        {
            // Setting port_open to false is how the port is closed; the event is unhooked so no
            // more input arrives here.
            if (comm.port_open)
                comm.port_open = false;

            if (null != _listening_thread)
            {
                comm.OnCommEvent -= _listening_thread;
            }
            ClearBuffer();
        }

        /// <summary>
        /// Clear the outgoing queue
        /// </summary>
        public void ClearBuffer()
        {
            // Only the outbox is cleared; inbox and any partial input are kept.
            lock (outbox)
            {
                outbox.Clear();
            }
        }

        #region SendMessage
        /// <summary>
        /// Send the message
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool SendMessage(ref MessageHandlerElement msg)
        {
            try
            {
                // The timer is paused while writing, so a tick cannot send the same message again
                // at the same moment.
                msg_timer.Enabled = false;

                // Once the port is reported gone, AddSendMessage refuses new messages because it
                // reads this cached flag.
                _port_still_available = comm.port_still_available;
                if (!_port_still_available)
                {
                    return false;
                }

                msg.status = MessageStatus.SENT;
                comm.WriteOutput(msg.message);
                // Retries count down on each send, including the first, so DEFAULT_RETRIES of 3
                // means three transmissions in total.
                msg.no_of_retries--;
                sent_messages++;

                msg_timer.Start();
                msg_timer.Enabled = true;
                return true;
            }
            catch
            {
                // A failed write uses up a transmission too, so the message still expires.
                msg.no_of_retries--;
                msg_timer.Enabled = true;
                return false;
            }
        }
        #endregion 

        /// <summary>
        /// Receive the available messag, and check for overlays, also check if 
        /// the message matches the outstanding message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListeningThread(object sender, EventArgs e)
        {
            // Ticks are held off while input is handled, so the timer does not resend a message
            // whose reply is being matched.
            msg_timer.Enabled = false;
            if (comm.InputBufferCount() > 0)
            {
                // Input builds up across events; SplitResponses takes complete responses out and
                // leaves any partial tail in input_message.
                input_message += comm.ReadInput();
                ArrayList responses_array = SplitResponses(ref input_message);
                received_messages += (ulong) responses_array.Count;

                
                lock (outbox)
                {
                    /// Try to tie up the response to the outgoing message
                    if (outbox.Count > 0)
                    {
                        // Only the head of the queue is outstanding, so replies are matched against it
                        // alone.
                        MessageHandlerElement msg = (MessageHandlerElement)outbox[0];
                        TieResponseCommandStatus tieResponseCommandStatus;
                        ResponseHandlerStatus responseHandlerStatus;

                        foreach (string box_msg in responses_array)
                        {
                            tieResponseCommandStatus = TieResponseCommand(box_msg, msg.message);
                            if (tieResponseCommandStatus == TieResponseCommandStatus.MATCHED)
                            {
                                // Once matched, the message leaves the queue whatever its handler
                                // returns.
                                outbox.Remove(msg);
                                msg.status = MessageStatus.RESPONDED;
                                msg.response_message = box_msg;

                                responseHandlerStatus = msg.ResponseHandler(box_msg);

                                if (responseHandlerStatus == ResponseHandlerStatus.VALID ||
                                    responseHandlerStatus == ResponseHandlerStatus.IGNORED)
                                {
                                    responsed_messages++;
                                    msg.status = MessageStatus.FINISHED;
                                }

                                // Handle any other messages in the queue.
                                HandleMessageQueue();
                            }
                        }
                    }
                    else 
                    {
                        // With nothing outstanding, any received text is thrown away, along with any
                        // partial response.
                        input_message = "";
                    }
                }
            }
            msg_timer.Enabled = true;
        }
        #region Msg Timer Tick

        /// <summary>
        /// If a message is lost in the slip stream then just forget about it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MsgTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            msg_timer.Enabled = false;
            lock (outbox)
            {
                if (outbox.Count > 0)
                {
                    MessageHandlerElement msg = (MessageHandlerElement)outbox[0];
                    //if we are fresh then send and start the timer
                    if (MessageStatus.FRESH == msg.status)
                    {
                        // The first send of a message happens here or in HandleMessageQueue, whichever
                        // runs first.
                        msg.timeout = msg.default_timeout;
                        SendMessage(ref msg);
                    }
                    else if (MessageStatus.SENT == msg.status)
                    {
                        // Expires once the retries are used up and the last send has had its
                        // whole timeout.
                        if (msg.no_of_retries <= 0 && msg.timeout <= 0)
                        {
                            msg.status = MessageStatus.EXPIRED;
                            outbox.Remove(msg);
                            msg.TooManyFailureHandler(msg.message);
                        } else
                        {
                            // The timeout counts down one per 100 ms tick; when it reaches zero the
                            // message is sent again.
                            if (msg.timeout <= 0)
                            {
                                msg.timeout = msg.default_timeout;

                                SendMessage(ref msg);
                            }
                            else
                            {
                                msg.timeout--;
                            }
                        }
                    }
                }
            }
            msg_timer.Enabled = true;
        }
        #endregion

        /// <summary>
        /// Sends the next message in the queue if it hasn't been sent yet.
        /// </summary>
        private void HandleMessageQueue()
        {
            lock (outbox)
            {
                if (outbox.Count > 0)
                {
                    MessageHandlerElement msg = (MessageHandlerElement)outbox[0];
                    if (MessageStatus.FRESH == msg.status)
                    {
                        msg.timeout = msg.default_timeout;
                        SendMessage(ref msg);
                    }
                }
            }
        }
    }
}
