/*
 * Tests NetworkUtil.GetIP against a one-shot HTTP listener on the port the tests' configuration
 * points it to. A helper serves a given page to a single request from a background thread. The two
 * facts check that the first address in the page is returned, and that a page without any address
 * raises ApplicationException.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using DynIPUpdate.Common;
using Xunit;

namespace DynIPUpdate.Tests
{
	public class CommonTests
	{
		/// <summary>
		/// Answers one request at the tests' DynIPUpdate.CheckIPUrl with the given page
		/// </summary>
		private static string GetIPFromPage(string page)
		{
			using(HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:18245/");
				listener.Start();
				Thread server = new Thread(() =>
				{
					HttpListenerContext context = listener.GetContext();
					byte[] body = Encoding.UTF8.GetBytes(page);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				});
				server.Start();
				try
				{
					return NetworkUtil.GetIP();
				}
				finally
				{
					// Waits for the response to be written before the listener is disposed, for at
					// most five seconds.
					server.Join(5000);
				}
			}
		}

		[Fact]
		public void GetIPReadsTheFirstAddressOfThePage()
		{
			Assert.Equal("203.0.113.7", GetIPFromPage("<html><body>Current IP Address: 203.0.113.7 (via 198.51.100.1)</body></html>"));
		}

		[Fact]
		public void GetIPThrowsOnAPageWithoutAddress()
		{
			Assert.Throws<ApplicationException>(() => GetIPFromPage("<html><body>Service unavailable</body></html>"));
		}
	}
}
