/*
 * Sends one email with optional file attachments over SMTP with SSL and login credentials. Every
 * failure is logged and mapped to an integer code instead of being thrown.
 */
using UnityEngine;
using System;
using System.Net.Mail;
using System.Net;

namespace UsefulBase
{
	public class MailBase
	{
		/// <summary>
		/// Sends email.
		/// </summary>
		/// <returns>
		/// 0 - no exceptions.
		/// 1 - ArgumentNullException.
		/// 2 - ObjectDisposedException.
		/// 3 - SmtpFailedRecipientsException.
		/// 4 - SmtpException.
		/// 5 - other exception.
		/// </returns>
		public static int SendMessage(string subject, string body, string[] attachments, string from, string password, string smtpServerAddress, string to)
		{
			// The message is created outside the try so the finally block can dispose it on every
			// path, including after a return.
			MailMessage mail = new MailMessage();
			SmtpClient SmtpServer = null;
			try {
				mail.From = new MailAddress(from);
				mail.To.Add(to);
				mail.Subject = subject;
				mail.Body = body;
				
				// A null attachments array throws here, and the general catch returns the "other"
				// code.
				for (int i = 0; i < attachments.Length; i++) {
					mail.Attachments.Add(new Attachment(attachments[i]));
				}
				
				SmtpServer = new SmtpClient(smtpServerAddress);
				SmtpServer.Port = 2525;
				SmtpServer.Credentials = new NetworkCredential(from, password);
				// SmtpClient.Timeout is in milliseconds, so a send is limited to 10 seconds.
				SmtpServer.Timeout = 10000;
				SmtpServer.EnableSsl = true;
				
				SmtpServer.Send(mail);
				return (int)SmtpErrorCode.None;
			} catch (ArgumentNullException e) {
				Debug.LogException(e);
				return (int)SmtpErrorCode.ArgumentNullException;
			} catch (ObjectDisposedException e) {
				Debug.LogException(e);
				return (int)SmtpErrorCode.ObjectDisposedException;
			} catch (SmtpFailedRecipientsException e) {
				// SmtpFailedRecipientsException derives from SmtpException, so this catch has to
				// come before the SmtpException one.
				Debug.LogException(e);
				return (int)SmtpErrorCode.SmtpFailedRecipientsException;
			} catch (SmtpException e) {
				Debug.LogException(e);
				return (int)SmtpErrorCode.SmtpException;
			} catch (Exception e) {
				Debug.LogException(e);
				return (int)SmtpErrorCode.Other;
			} finally {
				// Disposing the message closes its attachment files.
				mail.Dispose();
				if (SmtpServer != null)
					SmtpServer.Dispose();
			}
		}
	}
}
