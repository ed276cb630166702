/*
 * An exception type that adds no fields or behaviour of its own; each constructor just forwards
 * its arguments to Exception.
 */
using System;

namespace ElreVel.PrinterLibrary
{
	public class JunkSerialNumberException : Exception
	{
		public JunkSerialNumberException()
		{
		}
		
		public JunkSerialNumberException(string message) : base(message)
		{
		}
		
		public JunkSerialNumberException(string message, Exception innerException) : base(message, innerException)
		{
		}
		
		/// <summary>
		/// This serialization constructor restores the exception's state through the base class.
		/// </summary>
		protected JunkSerialNumberException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
