/*
 * A WebClient whose requests time out after two seconds, used by both event reporters.
 */
using System;
using System.Net;

namespace WelmeTor.WebEvents
{
  public class WC : WebClient
  {
    protected override WebRequest GetWebRequest(Uri address)
    {
      var request = base.GetWebRequest(address);
      request.Timeout = 2000; //Timeout after 2 seconds.
      return request;
    }
  }
}
