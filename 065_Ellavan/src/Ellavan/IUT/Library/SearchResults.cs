using System;
using System.Collections;
using System.DirectoryServices.Protocols;

namespace Ellavan.IUT.Library
{
    /// <summary>
    /// The class returned from PageResultSearchRequest.GetEnumerator() method
    /// it implement IEnumerable interface
    /// </summary>
    public class SearchResults : IEnumerable
    {
        SearchRequest _request;
        PageResultRequestControl _pagedRequestControl;
        LdapConnection _connection;
        TimeSpan _serverTimeLimit;
        /// <summary>
        ///  construct the paged result set enumerator.
        ///  Called by the PageResultSearchRequest
        /// </summary>
        public SearchResults(LdapConnection connection, SearchRequest request,
                              int pageCount, TimeSpan serverPageTimeLimit)
        {
            // The paging control is added to the caller's request object, which changes that
            // request. One instance should be enumerated only once, because the cookie stays at
            // its last value.
            _pagedRequestControl = new PageResultRequestControl(pageCount);
            _request = request;
            _request.Controls.Add(_pagedRequestControl);
            this._connection = connection;
            this._serverTimeLimit = serverPageTimeLimit;
        }
        /// <summary>
        /// IEnumerable interface implementation
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            SearchResponse response;
            PageResultResponseControl pageResponse;

            while (true)
            {
                // Send the request and retrieve the response.
                response = (SearchResponse)_connection.SendRequest(_request, _serverTimeLimit);

                // Locate the response control.
                if (response.ResultCode != ResultCode.Success)
                {
                    throw new Exception(
                        $"Failed to retrieve the response, result={response.ResultCode}");
                }

                // Paging needs exactly one control in the response, and it must be a
                // PageResultResponseControl. Any other shape throws rather than returning a
                // partial result.
                if (response.Controls.Length != 1 || !(response.Controls[0] is PageResultResponseControl))
                {
                    throw new Exception("The server does not implement paging search");
                }

                // Entries are yielded lazily page by page, so the next page request is sent only
                // after the consumer has read the current page.
                foreach (SearchResultEntry entry in response.Entries)
                    yield return entry;

                // Obtain the response control.
                pageResponse = (PageResultResponseControl)response.Controls[0];


                // Update the cookie for the next page.
                _pagedRequestControl.Cookie = pageResponse.Cookie;
                response = null;
                // Test for page completion.
                if (_pagedRequestControl.Cookie.Length == 0)
                {
                    // An empty cookie means the server has no more pages.
                    break;
                }
            }
        }
    }
}
