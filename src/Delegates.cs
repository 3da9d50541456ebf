namespace SyneRel
{
    /// <summary>Raised for each item written: its zero-based line and the number of items in its table.</summary>
    public delegate void Progresso_EventHandler(int line, int count);

    /// <summary>Raised on a failure: 1 for reading, 2 for a cell and 3 for saving, with the message.</summary>
    public delegate void Erro_EventHandler(int code, string message);
}
