using System.Runtime.InteropServices;

namespace Galberel.Fiscal.Driver
{
    /// <summary>
    /// Vrste odgovora fiskalnog servera.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum VrsteOdgovora
    {
        OK,
        Greska
    }

    /// <summary>
    /// Vrste zahtjeva koji se šalju fiskalnom serveru.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum VrsteZahtjeva
    {
        StampajFiskalniRacun,
        StampajReklamiraniRacun,
        StampajDuplikatFiskalnogRacuna,
        StampajDuplikatReklamiranogRacuna,
        StampajDuplikatPresjekaStanja,
        StampajPeriodicniIzvjestaj,
        StampajDuplikatPeriodicnogIzvjestaja,
        UnosStavkePoStavkuNaFiskalniRacun,
        StavkaPoStavkuUnos,
        KupacPoStavkuUnos,
        BrisiStavkuRacuna,
        PrekiniStampanjeRacuna,
        UpisiArtikal,
        UnosNovca,
        PovrationNovca,
        OsnovneInformacije,
        UpisiNaDisplej,
        NapustiFiskalniPrinter,
        PromjeniRezimRada
    }

    /// <summary>
    /// Vrste plaćanja.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum VrstePlacanja
    {
        Gotovina,
        Cek,
        Virman,
        KreditnomKarticom
    }

    [ComVisibleAttribute(true)]
    public enum StatusUredjaja
    {
        Normalan,
        USPJEH,
        UPOZORENJE,
        GRESKA
    }

    [ComVisibleAttribute(true)]
    public enum RezimRada
    {
        Normalan,
        StampaIRadSaBazom
    }

    /// <summary>
    /// Štampa cijelog računa odjednom ili stavku po stavku.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum RezimProdaje
    {
        StampaSvihStavki,
        StampaStavkaPoStavka
    }

    /// <summary>
    /// Vrste fiskalnih uređaja kojima fiskalni server upravlja.
    /// </summary>
    [ComVisibleAttribute(true)]
    public enum VrsteFiskalnihUredjaja
    {
        HSMHellMKIII
    }

    [ComVisibleAttribute(true)]
    public enum VrstaKomunikacije
    {
        PrekoGalberelFiscalServera
    }
}
