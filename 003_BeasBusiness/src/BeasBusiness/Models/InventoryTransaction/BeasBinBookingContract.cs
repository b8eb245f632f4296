namespace BeasBusiness.Models.InventoryTransaction
{
    /// <summary>
    /// One bin / RFID booking, as decided by the BEAS booking stored procedure.
    ///
    /// <para>
    /// BEAS owns the booking decision. The `register bin: MODE` search template is only
    /// the UI — a screen, a browser, a BEAS client, a script or an interface all end in
    /// the same stored procedure.
    /// </para>
    ///
    /// <para>
    /// The procedure is executed on the instance the document is keyed to. It inserts the
    /// booking header and position into the BEAS TRA tables, reposts the BEAS bin
    /// occupation and copies the rows it produced back into OBTR / OBTL / OBTQ / OBBQ.
    /// </para>
    ///
    /// <para>
    /// The procedure does not validate and finds no resting position when several cells
    /// hold the same batch. This DTO therefore still precomputes BinCode, Version,
    /// BatchNum and Quantity, so a failure is reported instead of silent.
    /// </para>
    /// </summary>
    /// <param name="TransNum">OIGE.DocEntry — the same TransNum the search template carries.</param>
    /// <param name="Instance">
    /// BEAS instance that owns the document's schema: 0 = local instance, else the number
    /// of remote instance N.
    /// </param>
    /// <param name="BatchNum">Predefined BEAS batch number; empty = unknown, first resting cell.</param>
    /// <param name="BinCode">Source bin; empty = the item's bin queue finds it.</param>
    /// <param name="Rfid">Physical RFID code, or one of the BEAS pseudo codes.</param>
    /// <param name="Quantity">Quantity of this movement, item inventory UoM.</param>
    /// <param name="PersonnelId">BEAS personnel id of the operator.</param>
    /// <param name="StationId">BEAS station code; empty = read from its master on the datasheet instance.</param>
    /// <param name="Version">Item version.</param>
    public sealed record BeasBinBookingRequest(
        int TransNum,
        int Instance,
        string BatchNum,
        string BinCode,
        string Rfid,
        decimal Quantity,
        string PersonnelId,
        string StationId,
        string Version);

    /// <summary>
    /// What the booking procedure returned.
    ///
    /// <para>
    /// Only <see cref="Code"/> = 1 means a booking was posted; any other value means
    /// nothing was posted. A failure never rejects the movement itself — the OIGE
    /// document is already posted.
    /// </para>
    ///
    /// <para>
    /// <see cref="Message"/> is one formatted sentence per code, so the caller can log or
    /// report it without carrying the code table.
    /// </para>
    /// </summary>
    public sealed record BeasBinBookingResult(int Code, string Message)
    {
        /// <summary>True only for code 1: the booking is posted.</summary>
        public bool Booked => Code == 1;
    }
}
