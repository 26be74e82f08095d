/*
 * A log sink taking a log name or exception, text, and extra values as params arrays.
 */
using System;

namespace Arcane.Engine.Log
{
	public interface iLogWriter
	{
        void Write(String LogName, String Message, params Object[] args);
        void WriteException(Exception Exception, String Comment, params Object[] args);
	}
}
