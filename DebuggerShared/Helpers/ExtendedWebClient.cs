/*
 * Extends WebClient to remember the URI of the last response, which can differ from the requested
 * one after a redirect.
 */
using System;
using System.Net;

namespace DebuggerShared.Helpers
{
	internal class ExtendedWebClient : WebClient
	{
		private Uri _responseUri;

		public Uri ResponseUri
		{
			get { return _responseUri; }
		}

		protected override WebResponse GetWebResponse( WebRequest request )
		{
			var response = base.GetWebResponse( request );
			_responseUri = response.ResponseUri;
			return response;
		}
	}
}
