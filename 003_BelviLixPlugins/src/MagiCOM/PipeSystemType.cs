namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// Kind of the pipe system a BelviLix project system belongs to.
    /// </summary>
    public enum PipeSystemType
    {
        PipeSystemType_DuctOrStub = 0,
        PipeSystemType_Heating = 1,
        PipeSystemType_Cooling = 2,
    }
}
