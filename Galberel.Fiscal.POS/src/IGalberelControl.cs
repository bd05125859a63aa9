namespace Galberel.Fiscal.POS
{
    /// <summary>
    /// Kontrola koju glavni prozor prikazuje; prije zamjene se pita može li se zatvoriti.
    /// </summary>
    public interface IGalberelControl
    {
        bool CanClose();

        bool Close();
    }
}
