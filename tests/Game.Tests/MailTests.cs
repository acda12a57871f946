/*
 * Runs MailBase.SendMessage against an in-process SMTP responder on loopback and checks both the
 * conversation it records and the integer code the call returns. LoopbackSmtp accepts connections
 * on a background thread and serves each one on its own thread. It upgrades the stream to TLS on
 * STARTTLS and appends every command and message line to Received under a lock, which All joins
 * for the assertions. The process-wide ServicePointManager certificate callback accepts the
 * self-signed certificate only around the calls that need it, and finally blocks reset it to null,
 * so the case expecting a refused certificate runs under the default check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using UsefulBase;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// MailBase.SendMessage against a small SMTP server of the test's own on loopback port 2525 (the port the code
	/// sets), speaking STARTTLS with a self-signed certificate made here. The server address is the caller's argument.
	/// </summary>
	public class MailTests
	{
		/// <summary>One connection per thread; each socket is bounded in time, and the listener stops on Dispose.</summary>
		sealed class LoopbackSmtp : IDisposable
		{
			/// <summary>
			/// The port is fixed, so only one server can listen at a time; each test disposes its
			/// server before constructing the next one.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 2525);
			readonly X509Certificate2 certificate;
			readonly Func<string, string> answer;
			public readonly List<string> Received = new List<string>();

			/// <summary>answer may replace the reply to a command (null keeps the normal one).</summary>
			public LoopbackSmtp(Func<string, string> answer = null)
			{
				// A null answer becomes a function that returns null for every line, so Serve can
				// always call it and fall back to its own default reply.
				this.answer = answer ?? (line => null);
				// Makes a P-256 self-signed certificate valid from a day ago to a day ahead. It is
				// reloaded from a PFX export so the server certificate outlives the using blocks
				// that dispose the key and the first certificate.
				using(ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
				using(X509Certificate2 cert = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256)
					.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
					certificate = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
				// The listener starts before the constructor returns, so a SendMessage issued
				// right after construction finds the port open.
				listener.Start();
				new Thread(Accept) { IsBackground = true }.Start();
			}

			void Accept()
			{
				try
				{
					while(true)
					{
						// Blocks until a client connects; listener.Stop in Dispose makes this
						// throw, and the catches below end the loop quietly.
						TcpClient client = listener.AcceptTcpClient();
						new Thread(() => Serve(client)) { IsBackground = true }.Start();
					}
				}
				catch(SocketException) { }
				catch(ObjectDisposedException) { }
			}

			void Serve(TcpClient client)
			{
				using(client)
				{
					try
					{
						client.NoDelay = true;
						// Two seconds bound each read and write, so a stalled client ends its
						// serving thread through the swallowed exception below instead of leaving
						// it waiting forever.
						client.ReceiveTimeout = client.SendTimeout = 2000;
						Stream stream = client.GetStream();
						var reader = new StreamReader(stream, Encoding.ASCII);
						// Each reply gets a trailing CRLF; multi-line EHLO replies already carry
						// CRLF between their lines.
						Action<string> send = reply => { byte[] b = Encoding.ASCII.GetBytes(reply + "\r\n"); stream.Write(b, 0, b.Length); };
						send("220 loopback");
						string line;
						while((line = reader.ReadLine()) != null)
						{
							// Locked because the test thread reads Received through All while
							// serving threads add to it.
							lock(Received)
								Received.Add(line);
							// The custom answer is computed for every line, but the STARTTLS
							// branch never uses it and the DATA branch overwrites it. Before TLS,
							// the default EHLO reply advertises STARTTLS; after TLS it advertises
							// AUTH LOGIN.
							string reply = answer(line);
							if(line.StartsWith("EHLO"))
								reply = reply ?? (stream is SslStream ? "250-loopback\r\n250 AUTH LOGIN" : "250-loopback\r\n250 STARTTLS");
							else if(line == "STARTTLS")
							{
								// The go-ahead goes out on the plain stream before the handshake;
								// continue then skips the generic reply at the end of the loop.
								send("220 go ahead");
								var ssl = new SslStream(stream);
								ssl.AuthenticateAsServer(certificate);
								stream = ssl;
								// A new reader is needed because the old one reads the raw socket
								// stream, not the TLS one.
								reader = new StreamReader(stream, Encoding.ASCII);
								continue;
							}
							else if(line.StartsWith("AUTH"))
								reply = reply ?? "334 UGFzc3dvcmQ6";
							else if(line == "DATA")
							{
								send("354 end with .");
								// Message lines up to the lone "." are recorded too, so headers
								// and base64 attachment bodies can be searched by the asserts.
								while((line = reader.ReadLine()) != null && line != ".")
									lock(Received)
										Received.Add(line);
								reply = "250 queued";
							}
							// MAIL, RCPT and any other line get 250 unless the answer function
							// replaced the reply.
							send(reply ?? "250 ok");
						}
					}
					catch(Exception) { }
				}
			}

			public string All { get { lock(Received) return string.Join("\n", Received); } }

			/// <summary>
			/// Stopping the listener ends Accept; each serving thread ends when its client closes
			/// or its timeout fires.
			/// </summary>
			public void Dispose() { listener.Stop(); }
		}

		/// <summary>
		/// Writes two small files into a fresh data folder; their names and contents are later
		/// looked for in the message's MIME parts.
		/// </summary>
		static string[] Attachments()
		{
			string folder = Boot.NewDataFolder();
			string log = Path.Combine(folder, "output_log.txt"), save = Path.Combine(folder, "GlobalStats.xml");
			File.WriteAllText(log, "log line");
			File.WriteAllText(save, "<GlobalStatistics />");
			return new[] { log, save };
		}

		/// <summary>
		/// Validation callback that returns true for any certificate, chain and error set.
		/// </summary>
		static RemoteCertificateValidationCallback AcceptAny = (sender, cert, chain, errors) => true;

		[Fact]
		public void AMessageWithAttachmentsGoesOverSslToTheCallersServer()
		{
			ServicePointManager.ServerCertificateValidationCallback = AcceptAny;
			try
			{
				using(var server = new LoopbackSmtp())
				{
					string[] files = Attachments();

					// Arguments in order: subject, body, attachment paths, sender, password,
					// server address, recipients; 0 means the message was sent.
					Assert.Equal(0, MailBase.SendMessage("Report", "What happened", files, "game@example.com", "secret", "127.0.0.1", "dev@example.com"));

					string all = server.All;
					Assert.Contains("STARTTLS", all);
					// The user name arrives base64-encoded on the AUTH line itself; the password
					// is checked separately because it comes on a later line.
					Assert.Contains("AUTH login " + Convert.ToBase64String(Encoding.ASCII.GetBytes("game@example.com")), all);
					Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("secret")), all);
					Assert.Contains("MAIL FROM:<game@example.com>", all);
					Assert.Contains("RCPT TO:<dev@example.com>", all);
					Assert.Contains("Subject: Report", all);
					Assert.Contains("name=output_log.txt", all);
					Assert.Contains("name=GlobalStats.xml", all);
					Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("log line")), all);
					// The attachment files are closed again.
					using(new FileStream(files[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
				}
			}
			finally
			{
				// Reset so later tests see the default certificate validation again.
				ServicePointManager.ServerCertificateValidationCallback = null;
			}
		}

		[Fact]
		public void EachFailureGivesItsCode()
		{
			string[] files = Attachments();

			// MailBase sets no certificate check of its own: a self-signed certificate is refused unless the caller accepts it
			// (an AuthenticationException, not an SmtpException).
			using(var server = new LoopbackSmtp())
			{
				// With no accepting callback, TLS fails before MAIL FROM is ever sent, and the
				// call returns 5.
				Assert.Equal(5, MailBase.SendMessage("Report", "Body", files, "game@example.com", "secret", "127.0.0.1", "dev@example.com"));
				Assert.DoesNotContain("MAIL FROM:<game@example.com>", server.All);
			}

			ServicePointManager.ServerCertificateValidationCallback = AcceptAny;
			try
			{
				// A refused recipient yields 3, here with two comma-separated recipients.
				using(var server = new LoopbackSmtp(line => line.StartsWith("RCPT") ? "550 no such user" : null))
					Assert.Equal(3, MailBase.SendMessage("Report", "Body", files, "game@example.com", "secret", "127.0.0.1", "dev@example.com, qa@example.com"));
				// A refused sender yields 4.
				using(var server = new LoopbackSmtp(line => line.StartsWith("MAIL") ? "553 sender refused" : null))
					Assert.Equal(4, MailBase.SendMessage("Report", "Body", files, "game@example.com", "secret", "127.0.0.1", "dev@example.com"));
			}
			finally
			{
				ServicePointManager.ServerCertificateValidationCallback = null;
			}

			// A missing attachment and a malformed sender, found before any connection.
			Assert.Equal(5, MailBase.SendMessage("Report", "Body", new[] { files[0] + ".gone" }, "game@example.com", "secret", "127.0.0.1", "dev@example.com"));
			// A sender without an "@" also yields 5.
			Assert.Equal(5, MailBase.SendMessage("Report", "Body", files, "game", "secret", "127.0.0.1", "dev@example.com"));

			// No server address at all.
			Assert.Equal(5, MailBase.SendMessage("Report", "Body", files, "game@example.com", "secret", "", "dev@example.com"));
		}
	}
}
