/*
 * Declares two delegate signatures for callbacks that take response, command or request strings.
 */
using System;

namespace Communication
{
    public delegate TieResponseCommandStatus TieResponseCommand_Ptr(String response, String command);
    public delegate void TooManyFailureHandler_Ptr(String request_str);
}
