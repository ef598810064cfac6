/*
 * Delegate for handlers that take a sender and an EventUpdateEventArgs.
 */
using ZenteRen.Api;

namespace ZenteRen
{
  public delegate void EventUpdateHandler(object sender, EventUpdateEventArgs e);
}
