/*
 * Holds one production time booking as a flat transfer object. It has four integer identifiers,
 * the booking's times, quantities and cost values, and fifteen user-defined text fields.
 * Descriptive values such as person names, resource details and customer data sit alongside them.
 * Only the identifiers, Zeit and Abgkz are non-nullable, so every other value can stay null. The
 * metadata namespace supplies StoredAsCharFlag, which is used on JournalEntry.
 */
using BeasBusiness.Models.System.Metadata;

namespace BeasBusiness.Models.ProductionTime
{
    public class ProductionTimeDto
    {
        /// <summary>
        /// The four identifiers are plain ints, so an identifier left unset reads as 0 rather than
        /// null.
        /// </summary>
        public int       BuchNrId          { get; set; }
        public int       BelnrId           { get; set; }
        public int       BelposId          { get; set; }
        public int       PosId             { get; set; }
        /// <summary>
        /// The reference properties here carry no default and stay null where the booking's column
        /// is NULL (a booking may leave its order text, type, person, resource or cost center open).
        /// </summary>
        public string?   Typ               { get; set; }
        public string?   Auftrag           { get; set; }
        public string?   PersId            { get; set; }
        /// <summary>
        /// AnfZeit and EndZeit are nullable, while Zeit is a non-nullable decimal. Nothing here
        /// derives Zeit from the two times or keeps the three values consistent.
        /// </summary>
        public DateTime? AnfZeit           { get; set; }
        public DateTime? EndZeit           { get; set; }
        public decimal   Zeit              { get; set; }
        /// <summary>
        /// Abgkz is a non-nullable bool, so a missing value cannot be told apart from false.
        /// Auswaertsbearbeitung, JournalEntry and Cancel differ: they are bool? and can stay null.
        /// </summary>
        public bool      Abgkz             { get; set; }
        public string?   TypeName          { get; set; }
        public string?   APlatzId          { get; set; }
        public string?   KststId           { get; set; }
        /// <summary>
        /// Costs come in Gk and Vk pairs, here and again for setup, additional, P and additional P
        /// costs. Each half is nullable on its own, so one can be set without the other.
        /// </summary>
        public decimal?  KostenGk          { get; set; }
        public decimal?  KostenVk          { get; set; }
        public decimal?  RuestGk           { get; set; }
        public decimal?  RuestVk           { get; set; }
        public decimal?  MengeGut          { get; set; }
        public decimal?  MengeSchlecht     { get; set; }
        public string?   Grund             { get; set; }
        public bool?     Auswaertsbearbeitung { get; set; }
        public int?      ResourcenposId    { get; set; }
        public DateTime? CreatedTimestamp  { get; set; }
        public string?   CreatedUser       { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string?   ModifiedUser      { get; set; }
        /// <summary>
        /// MengeGutRm and MengeSchlechtRm sit beside MengeGut and MengeSchlecht with their own RmMe
        /// and RmFaktor. The class does no conversion between them.
        /// </summary>
        public decimal?  MengeGutRm        { get; set; }
        public decimal?  MengeSchlechtRm   { get; set; }
        public string?   RmMe              { get; set; }
        public decimal?  RmFaktor          { get; set; }
        public string?   BatchNum          { get; set; }
        /// <summary>
        /// UDF1 to UDF4 are declared here and UDF5 to UDF15 further down; all fifteen are free
        /// strings.
        /// </summary>
        public string?   UDF1              { get; set; }
        public string?   UDF2              { get; set; }
        public string?   UDF3              { get; set; }
        public string?   UDF4              { get; set; }
        public string?   TimeTypeId        { get; set; }
        /// <summary>
        /// JournalEntry is the only property that carries StoredAsCharFlag. Whatever storage
        /// conversion that attribute drives applies to it and not to the other bool properties.
        /// </summary>
        [StoredAsCharFlag] public bool?     JournalEntry      { get; set; }
        public DateTime? DocDate           { get; set; }
        public DateTime? OrderDate         { get; set; }
        public decimal?  PositionQuantity  { get; set; }
        public string?   PositionUom       { get; set; }
        public decimal?  AdditionalPcGk    { get; set; }
        public decimal?  AdditionalPcVk    { get; set; }
        public decimal?  AdditionalCostGk  { get; set; }
        public decimal?  AdditionalCostVk  { get; set; }
        public string?   Project           { get; set; }
        public string?   PTimeTypeId       { get; set; }
        public decimal?  PCostGk           { get; set; }
        public decimal?  PCostVk           { get; set; }
        public decimal?  ExternalCost      { get; set; }
        public decimal?  AdditionalPCostGk { get; set; }
        public decimal?  AdditionalPCostVk { get; set; }
        public bool?     Cancel            { get; set; }
        public int?      ProcessId         { get; set; }
        public decimal?  TimeFactor        { get; set; }
        public string?   WkzId             { get; set; }
        public int?      PrjUid            { get; set; }
        public string?   DisplayName       { get; set; }
        /// <summary>
        /// PostInDocEntry, PostOutDocEntry and PostInBomDocEntry are nullable ints, so a booking
        /// without such a document keeps null rather than 0.
        /// </summary>
        public int?      PostInDocEntry    { get; set; }
        public int?      PostOutDocEntry   { get; set; }
        public string?   StationName       { get; set; }
        public int?      SlaveFromMaster   { get; set; }
        public int?      BplId             { get; set; }
        public string?   BplName           { get; set; }
        public string?   LogInfo           { get; set; }
        public string?   UDF5              { get; set; }
        public string?   UDF6              { get; set; }
        public string?   UDF7              { get; set; }
        public string?   UDF8              { get; set; }
        public string?   UDF9              { get; set; }
        public string?   UDF10             { get; set; }
        public string?   UDF11             { get; set; }
        public string?   UDF12             { get; set; }
        public string?   UDF13             { get; set; }
        public string?   UDF14             { get; set; }
        public string?   UDF15             { get; set; }
        public int?      PostInBomDocEntry { get; set; }
        /// <summary>
        /// These trailing nullable strings carry names and descriptive text for the person,
        /// resource, item, customer and operation. Any of them may be null independently of the
        /// others.
        /// </summary>
        public string?   FirstName         { get; set; }
        public string?   FirstName2        { get; set; }
        public string?   LastName          { get; set; }
        public string?   ResourceDescription { get; set; }
        public string?   ResourceGroup     { get; set; }
        public string?   ResourceLocation  { get; set; }
        public string?   ResourceType      { get; set; }
        public string?   ItemCode          { get; set; }
        public string?   CustomerId        { get; set; }
        public string?   CustomerName      { get; set; }
        public string?   AdditionalText    { get; set; }
        public string?   Activity          { get; set; }
        public string?   OpSequence        { get; set; }
    }
}
