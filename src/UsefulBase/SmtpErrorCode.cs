/*
 * Internal codes named like exception types, with None as zero and Other as the last value.
 */
using System;
using System.Net.Mail;

namespace UsefulBase
{
	internal enum SmtpErrorCode
	{
		None,
		ArgumentNullException,
		ObjectDisposedException,
		SmtpFailedRecipientsException,
		SmtpException,
		Other
	}
}
