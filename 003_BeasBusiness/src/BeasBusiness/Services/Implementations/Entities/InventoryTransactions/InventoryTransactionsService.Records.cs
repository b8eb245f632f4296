using System;
using System.Collections.Generic;
using System.Globalization;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

/// <summary>
/// Mutaciones de inventario entre almacenes, contra el DI API nativo.
/// </summary>
public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    private sealed partial record ResolvedBatch(int SysNumber, string BatchNumber, string SerialNumber, string BeasKey, string Version)
    {
        /// <summary>
        /// Placeholder with no batch and no serial. Its BeasKey is an empty string, not null,
        /// matching what For returns for a serial item whose SysNumber is 0, so key comparisons
        /// need no null check.
        /// </summary>
        public static readonly ResolvedBatch None = new(0, null, null, "", null);

        /// <summary>Parte el código de una fila del formulario en el lote resuelto: los artículos
        /// gestionados por lote llevan el código como lote y como clave BEAS; el resto lo lleva como
        /// número de serie, con el SysNumber (si lo hay) como clave.</summary>
        public static ResolvedBatch For(ResolvedItem item, string number, int sysNumber) => item.BatchManaged
            ? new ResolvedBatch(sysNumber, number, null, number, null)
            : new ResolvedBatch(sysNumber, null, number, sysNumber > 0 ? sysNumber.ToString(CultureInfo.InvariantCulture) : "", null);
    }

    /// <summary>
    /// Movimiento de hueco derivado de una línea: el hueco del almacén de la línea
    /// <c>LineIndex</c> y si hay que sacar (TakesOut) o meter.
    /// </summary>
    private sealed record BeasBinMovement(int LineIndex, ResolvedLine Line, string WarehouseCode, string BinCode, bool TakesOut);

    /// <summary>Cabecera de documento del formulario: fecha contable, referencia,
    /// concepto de entrada/salida y campos de usuario.</summary>
    private sealed record DocumentHeader(DateTime? DocumentDate, string Reference, string EntryReason,
        IReadOnlyDictionary<string, string> UserFields = null);

    /// <summary>Origen de una transacción: el tipo y, cuando procede, la orden de trabajo,
    /// la posición y la línea de lista de materiales.</summary>
    private sealed record TransactionOrigin(string Type, int? WorkOrderId, int? PositionId, int? BomLineId);

    /// <summary>Tipo del documento más la orden y material activos.</summary>
    private sealed record TransactionContext(string Type, WorkOrderReservationOwner WorkOrder, string MaterialItemCode);

    /// <summary>Resultado de una resolución: el refusal —un <see
    /// cref="InventoryTransactionResultDto"/> listo para devolver— o el valor resuelto.</summary>
    private sealed record Resolution<T>(InventoryTransactionResultDto Refusal, T Value) where T : class
    {
        /// <summary>
        /// A null Refusal is what marks success, so callers should test Refusal rather than Value.
        /// Resolved(null) yields a record with both members null.
        /// </summary>
        public static Resolution<T> Resolved(T value) => new(null, value);
        /// <summary>
        /// Value is left as default, which is null because T is constrained to a class, so a
        /// refused result never carries a partial value.
        /// </summary>
        public static Resolution<T> Refused(string reasonKey, string detail) => new(Refuse(reasonKey, detail), default);
        /// <summary>
        /// Wraps an already built refusal unchanged, which lets a refusal produced for one T be
        /// passed on as a Resolution of another T without rebuilding it.
        /// </summary>
        public static Resolution<T> From(InventoryTransactionResultDto refusal) => new(refusal, default);
    }

    /// <summary>Línea de un pedido de compra recibida sobre una línea del documento.</summary>
    private sealed partial record ReceivedOrderLine(
        ResolvedLine Line,          // línea a la que se vuelca la cantidad de compra
        string CardCode,            // socio de negocio del pedido
        int PurchaseOrderEntry,     // pedido de compra enlazado
        int PurchaseOrderLine,      // línea del pedido
        decimal OrderQuantity,      // cantidad a recibir
        bool NewBatch,              // alta sin lote pre-asignado
        DateTime AdmissionDate,     // fecha de admisión del lote
        DateTime? ExpiryDate,       // fecha de caducidad
        string Project);            // código de proyecto del pedido
}
