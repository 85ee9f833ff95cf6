namespace SqliteDAO.Model
{
    /// <summary>
    /// Base of every model that a DetailBaseRecovery writer exports.
    /// </summary>
    public abstract class DataBaseModel
    {
    }
}
