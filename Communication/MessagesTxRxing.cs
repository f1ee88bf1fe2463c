using System.Collections;
using System.Timers;

namespace Communication
{
    /// <summary>
    /// Message Responsed by Means of Transmission / Reception failure
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>
        /// Message hasn't been sent before
        /// </summary>
        FRESH,

        /// <summary>
        /// Message has been sent - awaiting response
        /// </summary>
        SENT,

        /// <summary>
        /// Message has received a response
        /// </summary>
        RESPONDED,

        /// <summary>
        /// Message received too many response timeouts
        /// </summary>
        EXPIRED,

        /// <summary>
        /// Message has received a valid response
        /// </summary>
        FINISHED
    };

    /// <summary>
    /// Element of an outgoing message based on the comm interface to be sent
    /// to various devices.  Builds in a time out period to retransmit the message
    /// as polling protocol may not have enough memory buffering available to retain
    /// the data in their queues.
    /// </summary>
    public class MessageHandlerElement
    {
        #region Defaults
        /// <summary>
        /// Default time out time available to send the message
        /// </summary>
        public const int DEFAULT_TIMEOUT = 1; /// 1/10th of a second

        /// <summary>
        /// Default number of times to send the message
        /// </summary>
        public const int DEFAULT_RETRIES = 3;
        #endregion

        #region Data
        /// <summary>
        /// Message status - how long since it left the system
        /// </summary>
        public MessageStatus status = MessageStatus.FRESH;

        /// <summary>
        /// Text to send as the message.  Must be built raw at the origin
        /// before the SendMessage() function is totally aware of what requirements
        /// this has.
        /// </summary>
        public string message = "";

        /// <summary>
        /// Valid message received
        /// </summary>
        public string response_message;

        #region Timeout Management
        /// <summary>
        /// Intermediate variable that stores the current timeout in ticks.
        /// </summary>
        public int timeout = DEFAULT_TIMEOUT;

        /// <summary>
        /// Default timeout - restored when a timeout occurs.
        /// </summary>
        public int default_timeout = DEFAULT_TIMEOUT;
        #endregion Timeout Management

        /// <summary>
        /// Total number of transmissions, counted down by one on each send, including the first.
        /// </summary>
        public int no_of_retries = DEFAULT_RETRIES;

        #region Callbacks
        /// <summary>
        /// What to do after receiving a valid response
        /// </summary>
        public ResponseHandler_Ptr ResponseHandler = null;

        /// <summary>
        /// What to do after too many failures in sending a message
        /// </summary>
        public TooManyFailureHandler_Ptr TooManyFailureHandler = null;

        #endregion Callbacks

        #endregion // Data

        /// <summary>
        /// Default handlers for all parts
        /// </summary>
        public MessageHandlerElement()
        {
            ResponseHandler = new ResponseHandler_Ptr(DefaultResponseHandler);
            TooManyFailureHandler = new TooManyFailureHandler_Ptr(DefaultTooManyFailureHandler);
        }

        public MessageHandlerElement(string msg_text,
            ResponseHandler_Ptr ResponseHandler,
            TooManyFailureHandler_Ptr TooManyFailureHandler,
            int timeout, int number_of_retries)
		{
            // Null handlers are replaced with defaults, so the queue can always call them without
            // checking.
            if (null == ResponseHandler)
            {
                this.ResponseHandler = new ResponseHandler_Ptr(DefaultResponseHandler);
            }
            else
            {
                this.ResponseHandler = ResponseHandler;
            }

            if (null == TooManyFailureHandler)
            {
                this.TooManyFailureHandler = new TooManyFailureHandler_Ptr(DefaultTooManyFailureHandler);
            }
            else
            {
                this.TooManyFailureHandler = TooManyFailureHandler;
            }
            // timeout is in timer ticks here; AddSendMessage converts milliseconds to ticks before
            // calling.
            default_timeout = timeout;
            no_of_retries = number_of_retries;

            message = msg_text;
		}

        #region Default Functions
        private static ResponseHandlerStatus DefaultResponseHandler(string response_str)
        {
            // IGNORED counts as a successful reply, so a message without a handler still ends
            // FINISHED.
            return ResponseHandlerStatus.IGNORED;
        }

        private static void DefaultTooManyFailureHandler(string request_str)
        {
            // null function for too many response retries
        }
        #endregion
    }

    /// <summary>
    /// Message Handler - handles multiple messages from transmission and reception to and from many
    /// different points on the system.  Includes timeouts, retries and also handshaking and managing 
    /// the output queue.
    /// </summary>
	public partial class MessageHandler
    {
        public CommInterface comm { 
            get
            {
                return _comm;
            }
            set
            {
                // Replacing the port disconnects first, which also empties the outgoing queue.
                if (null != _comm)
                {
                    this.Disconnect();
                }
                this._comm = value;
                // Subscribes the stored listener; in the constructor this runs before that
                // delegate exists, so that subscription is null.
                this._comm.OnCommEvent += _listening_thread;
            }
        } // the port to pump data into
        internal CommInterface _comm = null;

        #region Message Statistics
        /// <summary>
        /// Number of messages sent out
        /// </summary>
        public ulong sent_messages = 0;

        /// <summary>
        /// Number of messages sent out (ignoring retries for the unique count)
        /// </summary>
        public ulong unique_sent_messages = 0;

        /// <summary>
        /// Number of responses received
        /// </summary>
        public ulong received_messages = 0;
        #endregion

        #region Timer variables
        private const double MESSAGE_TIMER_TICK_INTERVAL = 100.0; // 100 ms
        public System.Timers.Timer msg_timer = null;
        #endregion Timer variables

        #region AddSendMessage
        /// <summary>
        /// Queue a message with the default timeout and retries
        /// </summary>
        /// <param name="msg_text"></param>
        /// <param name="ResponseHandler"></param>
        /// <param name="TooManyFailureHandler"></param>
        /// <returns>true if the port is still available</returns>
        public bool AddSendMessage(string msg_text,
            ResponseHandler_Ptr ResponseHandler,
            TooManyFailureHandler_Ptr TooManyFailureHandler)
        {
            return AddSendMessage(msg_text, ResponseHandler, TooManyFailureHandler,
                MessageHandlerElement.DEFAULT_TIMEOUT, MessageHandlerElement.DEFAULT_RETRIES);
        }

        /// <summary>
        /// Queue a message to be sent
        /// </summary>
        /// <param name="msg_text"></param>
        /// <param name="ResponseHandler"></param>
        /// <param name="TooManyFailureHandler"></param>
        /// <param name="timeout">timeout in ms</param>
        /// <param name="number_of_retries"></param>
        /// <returns>true if the port is still available</returns>
        public bool AddSendMessage(string msg_text,
            ResponseHandler_Ptr ResponseHandler,
            TooManyFailureHandler_Ptr TooManyFailureHandler,
            int timeout, int number_of_retries)
        {
            // Uses the flag as it was last seen by SendMessage, so the first failure is only
            // noticed after a send attempt.
            bool port_available = _port_still_available;
            if (port_available)
            {
                // Milliseconds are turned into ticks, rounding down with a floor of one tick: 250
                // ms gives 2 ticks and 50 ms gives 1.
                int timeout_ticks = (int)(timeout / MESSAGE_TIMER_TICK_INTERVAL);
                if (timeout_ticks < 1)
                {
                    timeout_ticks = 1;
                }
                MessageHandlerElement msg = new MessageHandlerElement(msg_text, ResponseHandler, TooManyFailureHandler, timeout_ticks, number_of_retries);
                lock (outbox)
                {
                    outbox.Add(msg);
                }
                unique_sent_messages++;
                // Sends the message at once if it is at the head of the queue; otherwise it waits
                // behind earlier messages.
                HandleMessageQueue();
            }
            else
            {
                // Nothing is queued, but the existing queue still gets a chance to move.
                HandleMessageQueue();
            }
            return port_available;
        }
        #endregion
    }
}
