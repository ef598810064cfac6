using System.Collections.Generic;
using ZenteRen.Api;
using ZenteRen;


namespace ZenteRen
{
  public interface IIrasApiNewEventsReceivedConsumer
  {
    /// <param name="e">List of all Events recieved after last try to communicate</param>
    void NewEventsReceived(EventUpdateEventArgs e);
  }


  /// <summary>
  /// Full listener contract. Implementers also receive NewEventsReceived through the inherited
  /// interface.
  /// </summary>
  public interface IIrasApiAllEventsConsumer : IIrasApiNewEventsReceivedConsumer
  {
 
    void ConfigurationChanged();

    /// <param name="error">error object cintains additional error information</param>
    void ErrorOccured(ServerBoxErrorArgs error);

    /// <summary>
    /// These notifications carry no arguments, so a consumer must read changed state elsewhere.
    /// </summary>
    void OverViewChanged();
    void RevisionStateChanged();
    void RevisionDateChanged();
    
    void RevisionOverviewChanged();
    void ConnectionStateChanged();
    void TextUpdateReceived();
  }

  /// <summary>
  /// FBF specific light information
  /// </summary>
  public interface IIrasApiFbfUpdateConsumer
  {
    void FbfUpdate(FbfLedStateChangeEventArgs e);
  }
}
