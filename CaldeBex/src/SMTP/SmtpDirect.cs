/*
 * Stores an SMTP server name, sends ASCII text over a socket, and checks that the server's reply
 * starts with an expected three-digit status code.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace SMTP {
	public class SmtpDirect {
  		#region Private Fields

		private String SmtpServer;

		#endregion Private Fields

		#region Public Methods

		public void SetServer(String server) {
			this.SmtpServer = server;
		}

		#endregion Public Methods

		#region Private Methods

        private void Senddata(Socket s, String msg) {
			System.Text.Encoding enc = Encoding.ASCII;
			Byte[] Data = enc.GetBytes(msg);
			s.Send(Data, 0, Data.Length, SocketFlags.None);
		}

        private bool Check_Response(Socket s, int response_expected) {
			// Fifty polls at 100 ms give about a five-second wait for reply data before returning
			// false.
			int timeout = 50;
			Byte[] Rs = new Byte[1024];
			System.Text.Encoding enc = Encoding.ASCII;
			if (s.Available == 0) {
				while (true) {
					System.Threading.Thread.Sleep(100);
					timeout--;
					if (timeout <= 0) {
						return false;
					}
					if (s.Available != 0) {
						break;
					}
				}
			}
			s.Receive(Rs, 0, Math.Min(s.Available, Rs.Length), SocketFlags.None);
			// Only the first three characters are parsed, so "250 OK" gives 250; a non-numeric
			// start makes Convert.ToInt32 throw.
			return (Convert.ToInt32(enc.GetString(Rs).Substring(0, 3)) == response_expected);
		}

		#endregion Private Methods
	}
}
