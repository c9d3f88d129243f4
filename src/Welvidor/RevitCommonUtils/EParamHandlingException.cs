/*
 * Exception carrying a ParamHandlingStatus code with its message; the text is kept in its own
 * field and served through the Message override.
 */
using System;

namespace Welvidor.RevitCommonUtils
{
    public class EParamHandlingException : Exception
    {
        public EParamHandlingException(ParamHandlingStatus errorCode, String message)
        {
            m_errorCode = errorCode;
            // A null message throws NullReferenceException here.
            m_message = (String)message.Clone();
        }
        private ParamHandlingStatus m_errorCode;
        private String m_message;

        public ParamHandlingStatus errorCode
        {
            get
            { return m_errorCode; }
        }

        public override string Message
        {
            get
            { return m_message; }
        }
    }
}
