/// <summary>
/// Named categories for log entries; Api is 0, the rest count up by one.
/// </summary>
internal enum LogCategory
{
  Api=0,
  ApiDetail,
  EventsRecieved,
  Network,
  Error,
  Launch,
  UI,
  GCM,
  Test,
  DB,
  DNS,
  GeneralDetail,
  Revision,
  TTS,
  Menu,
  Project,
  FAT
  
}
