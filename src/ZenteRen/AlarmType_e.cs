namespace ZenteRen
{
    /// <summary>
    /// The FAT's event layers. Idle lies above every layer id, so it seeds a search for the lowest
    /// layer that holds events.
    /// </summary>
    enum AlarmType_e
    {
        Alarm = Constants.LAYER_FIRE,
        Fault = Constants.LAYER_FAULT,
        System = Constants.LAYER_DISABLE,
        Idle = Constants.LAYER_UNKNOWN
    }
}
