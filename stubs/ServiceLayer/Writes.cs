// Stand-in for the SAP Business One Service Layer's entity writes: each POST/PATCH/DELETE of an entity
// (items, business partners, marketing documents, inventory documents, manufacturers, ...) becomes an
// INSERT/UPDATE/DELETE in the company's schema, with the Service Layer's field names turned into the
// company tables' column names. Values always travel as parameters.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Npgsql;
using NpgsqlTypes;

namespace ServiceLayerStandIn;

/// <summary>A Service Layer entity: its table, its key, its document lines and its field names.</summary>
record Entity(string Table, string KeyField, string KeyColumn, string? LineTable = null, string LinesField = "DocumentLines",
    Dictionary<string, string>? Fields = null, int Stock = 0, int ObjType = 0, string? Commits = null);

class Writes(string connectionString)
{
    static readonly Dictionary<string, string> DocumentFields = new()
    {
        ["DocEntry"] = "DocEntry", ["DocNum"] = "DocNum", ["Reference1"] = "Ref1", ["Reference2"] = "Ref2",
        ["JournalMemo"] = "JrnlMemo", ["DocCurrency"] = "DocCur", ["BPL_IDAssignedToInvoice"] = "BPLId",
        ["FromWarehouse"] = "Filler", ["ToWarehouse"] = "ToWhsCode", ["RequriedDate"] = "ReqDate",
        ["RequesterName"] = "ReqName", ["DocObjectCode"] = "ObjType",
    };

    static readonly Dictionary<string, string> LineFields = new()
    {
        ["ItemDescription"] = "Dscription", ["WarehouseCode"] = "WhsCode", ["FromWarehouseCode"] = "FromWhsCod",
        ["UnitPrice"] = "PriceBefDi", ["DiscountPercent"] = "DiscPrcnt", ["AccountCode"] = "AcctCode",
        ["CostingCode"] = "OcrCode", ["ProjectCode"] = "Project", ["UoMEntry"] = "UomEntry", ["UoMCode"] = "UomCode",
        ["RequiredDate"] = "PQTReqDate", ["LineVendor"] = "LineVendor", ["ShipDate"] = "ShipDate",
    };

    static readonly Dictionary<string, string> ItemFields = new()
    {
        ["ForeignName"] = "FrgnName", ["ItemsGroupCode"] = "ItmsGrpCod", ["BarCode"] = "CodeBars",
        ["InventoryUOM"] = "InvntryUom", ["ProcurementMethod"] = "PrcrmntMtd", ["DefaultWarehouse"] = "DfltWH",
        ["Mainsupplier"] = "CardCode", ["SalesUnitWeight1"] = "SWeight1", ["ManageBatchNumbers"] = "ManBtchNum",
        ["ManageSerialNumbers"] = "ManSerNum", ["Valid"] = "validFor", ["ValidFrom"] = "validFrom", ["ValidTo"] = "validTo",
        ["ValidRemarks"] = "ValidComm", ["Frozen"] = "frozenFor", ["FrozenFrom"] = "frozenFrom", ["FrozenTo"] = "frozenTo",
        ["FrozenRemarks"] = "FrozenComm", ["User_Text"] = "UserText", ["SalesItem"] = "SellItem",
        ["PurchaseItem"] = "PrchseItem", ["InventoryItem"] = "InvntItem", ["PlanningSystem"] = "PlaningSys",
        ["IssueMethod"] = "IssueMthd", ["IsPhantom"] = "Phantom", ["MinOrderQuantity"] = "MinOrdrQty",
        ["MinInventory"] = "MinLevel", ["MaxInventory"] = "MaxLevel", ["DesiredInventory"] = "ReorderQty",
        ["ManageStockByWarehouse"] = "ByWh", ["PurchaseUnit"] = "BuyUnitMsr", ["SalesUnit"] = "SalUnitMsr",
        ["Manufacturer"] = "FirmCode", ["UoMGroupEntry"] = "UgpEntry",
    };

    static readonly Dictionary<string, Entity> Entities = new(StringComparer.Ordinal)
    {
        ["Items"] = new("OITM", "ItemCode", "ItemCode", Fields: ItemFields),
        ["BusinessPartners"] = new("OCRD", "CardCode", "CardCode", Fields: new()
        {
            ["FederalTaxID"] = "LicTradNum", ["EmailAddress"] = "E_Mail", ["Phone1"] = "Phone1", ["PriceListNum"] = "ListNum",
        }),
        ["Orders"] = new("ORDR", "DocEntry", "DocEntry", "RDR1", ObjType: 17, Commits: "IsCommited"),
        ["Quotations"] = new("OQUT", "DocEntry", "DocEntry", "QUT1", ObjType: 23),
        ["DeliveryNotes"] = new("ODLN", "DocEntry", "DocEntry", "DLN1", ObjType: 15),
        ["Invoices"] = new("OINV", "DocEntry", "DocEntry", "INV1", ObjType: 13),
        ["PurchaseOrders"] = new("OPOR", "DocEntry", "DocEntry", "POR1", ObjType: 22, Commits: "OnOrder"),
        ["PurchaseRequests"] = new("OPRQ", "DocEntry", "DocEntry", "PRQ1", ObjType: 1470000113),
        ["PurchaseQuotations"] = new("OPQT", "DocEntry", "DocEntry", "PQT1", ObjType: 540000006),
        ["PurchaseDeliveryNotes"] = new("OPDN", "DocEntry", "DocEntry", "PDN1", ObjType: 20),
        ["PurchaseReturns"] = new("ORPD", "DocEntry", "DocEntry", "RPD1", ObjType: 21),
        ["InventoryGenEntries"] = new("OIGN", "DocEntry", "DocEntry", "IGN1", Stock: 1, ObjType: 59),
        ["InventoryGenExits"] = new("OIGE", "DocEntry", "DocEntry", "IGE1", Stock: -1, ObjType: 60),
        ["StockTransfers"] = new("OWTR", "DocEntry", "DocEntry", "WTR1", "StockTransferLines", ObjType: 67),
        ["InventoryTransferRequests"] = new("OWTQ", "DocEntry", "DocEntry", "WTQ1", "StockTransferLines", ObjType: 1250000001),
        ["Drafts"] = new("ODRF", "DocEntry", "DocEntry", "DRF1"),
        ["ProductionOrders"] = new("OWOR", "AbsoluteEntry", "DocEntry", "WOR1", "ProductionOrderLines", new()
        {
            ["ItemNo"] = "ItemCode", ["PlannedQuantity"] = "PlannedQty", ["DueDate"] = "DueDate", ["Warehouse"] = "Warehouse",
        }),
        ["Manufacturers"] = new("OMRC", "Code", "FirmCode", Fields: new() { ["ManufacturerName"] = "FirmName" }),
        ["ServiceCalls"] = new("OSCL", "ServiceCallID", "callID", Fields: new()
        {
            ["Subject"] = "subject", ["CustomerCode"] = "customer", ["CustomerName"] = "custmrName", ["ItemCode"] = "itemCode",
            ["Status"] = "status", ["Priority"] = "priority", ["Description"] = "descrption", ["Resolution"] = "resolution",
            ["CreationDate"] = "createDate", ["ClosingDate"] = "closeDate",
        }),
        ["Activities"] = new("OCLG", "ActivityCode", "ClgCode", Fields: new()
        {
            ["ActivityDate"] = "CntctDate", ["ActivityTime"] = "CntctTime", ["ActivityType"] = "CntctType", ["HandledBy"] = "AttendUser",
        }),
        ["BatchNumberDetails"] = new("OBTN", "DocEntry", "AbsEntry", Fields: new()
        {
            ["Batch"] = "DistNumber", ["BatchAttribute1"] = "MnfSerial", ["BatchAttribute2"] = "LotNumber",
            ["AdmissionDate"] = "InDate", ["ManufacturingDate"] = "MnfDate", ["ExpirationDate"] = "ExpDate", ["Details"] = "Notes",
        }),
        ["SerialNumberDetails"] = new("OSRN", "DocEntry", "AbsEntry", Fields: new()
        {
            ["SerialNumber"] = "DistNumber", ["MfrSerialNo"] = "MnfSerial", ["AdmissionDate"] = "InDate",
            ["ManufacturingDate"] = "MnfDate", ["ExpirationDate"] = "ExpDate", ["MfrWarrantyStart"] = "GrntStart",
            ["MfrWarrantyEnd"] = "GrntExp", ["Details"] = "Notes",
        }),
        ["UnitOfMeasurements"] = new("OUOM", "AbsEntry", "UomEntry", Fields: new() { ["Code"] = "UomCode", ["Name"] = "UomName" }),
        ["Users"] = new("OUSR", "InternalKey", "USERID", Fields: new()
        {
            ["UserCode"] = "USER_CODE", ["UserName"] = "U_NAME", ["eMail"] = "E_Mail", ["MobilePhoneNumber"] = "PortNum",
        }),
    };

    /// <summary>Enumeration values the Service Layer takes, as the company tables store them.</summary>
    static readonly Dictionary<string, string> EnumValues = new()
    {
        ["tYES"] = "Y", ["tNO"] = "N", ["cCustomer"] = "C", ["cSupplier"] = "S", ["cLid"] = "L",
        ["bom_Buy"] = "B", ["bom_Make"] = "M", ["itItems"] = "I", ["itLabor"] = "L", ["itTravel"] = "T",
        ["im_Backflush"] = "B", ["im_Manual"] = "M", ["bop_MRP"] = "M", ["bop_None"] = "N",
        ["bdsStatus_Released"] = "0", ["bdsStatus_NotAccessible"] = "1", ["bdsStatus_Locked"] = "2",
        ["iNotATree"] = "N", ["iProductionTree"] = "P", ["iSalesTree"] = "S", ["iAssemblyTree"] = "A", ["iTemplateTree"] = "T",
        ["bost_Open"] = "O", ["bost_Close"] = "C", ["boposCanceled"] = "C",
    };

    record Column(string Name, string Type, bool Nullable, bool HasDefault, int? Length);

    public async Task<IResult> HandleAsync(string company, string method, string path, JsonObject body)
    {
        var (name, key, action) = Parse(path);
        if (!Entities.TryGetValue(name, out var entity))
            return Errors.Result(404, -1, $"Resource not found for the segment '{name}'.");
        try
        {
            await using var connection = await OpenAsync(company);
            // PUT is treated like PATCH here, so fields missing from the body keep their stored
            // values. In the Service Layer, PUT replaces the whole entity and resets the
            // properties it omits. DELETE here also removes any document with its lines, while the
            // Service Layer refuses to remove most marketing documents and expects them to be
            // closed or canceled instead.
            return (method, key, action) switch
            {
                ("POST", null, null) => await CreateAsync(connection, entity, body),
                ("PATCH", not null, null) or ("PUT", not null, null) => await UpdateAsync(connection, entity, key, body),
                ("DELETE", not null, null) => await DeleteAsync(connection, entity, key),
                ("POST", not null, "Close") => await SetAsync(connection, entity, key, "DocStatus", "C"),
                ("POST", not null, "Cancel") => await SetAsync(connection, entity, key, "CANCELED", "Y"),
                ("GET", not null, null) => await ReadAsync(connection, entity, key),
                _ => Errors.Result(405, -1, $"{method} is not supported on '{path}'."),
            };
        }
        catch (PostgresException e)
        {
            return Errors.Result(400, -10, e.MessageText);
        }
        catch (FormatException e)
        {
            return Errors.Result(400, -5002, e.Message);
        }
    }

    /// <summary>The company's B1 user (OUSR) with the Service Layer's field names, or null.</summary>
    public async Task<Dictionary<string, object?>?> FindUserAsync(string company, string userName)
    {
        await using var connection = await OpenAsync(company);
        await using var command = new NpgsqlCommand(
            "SELECT \"USERID\", \"USER_CODE\", \"U_NAME\" FROM \"OUSR\" WHERE upper(\"USER_CODE\") = upper(@user)", connection);
        command.Parameters.AddWithValue("user", userName);
        try
        {
            await using var reader = await command.ExecuteReaderAsync();
            if (!await reader.ReadAsync()) return null;
            return new() { ["InternalKey"] = reader.GetValue(0), ["UserCode"] = reader.GetValue(1), ["UserName"] = reader.GetValue(2) };
        }
        catch (PostgresException) { return null; }
    }

    /// <summary>CompanyService_GetItemPrice: the item's price on the business partner's price list (ITM1).</summary>
    public async Task<IResult> ItemPriceAsync(string company, JsonObject parameters)
    {
        await using var connection = await OpenAsync(company);
        await using var command = new NpgsqlCommand(
            "SELECT p.\"Price\", p.\"Currency\" FROM \"ITM1\" p WHERE p.\"ItemCode\" = @item AND p.\"PriceList\" = " +
            "COALESCE((SELECT b.\"ListNum\" FROM \"OCRD\" b WHERE b.\"CardCode\" = @card), @list)", connection);
        command.Parameters.AddWithValue("item", (string?)parameters["ItemCode"] ?? "");
        command.Parameters.AddWithValue("card", (string?)parameters["CardCode"] ?? "");
        command.Parameters.AddWithValue("list", (int?)parameters["PriceList"] ?? 1);
        try
        {
            await using var reader = await command.ExecuteReaderAsync();
            // No price on the list: the answer carries no price and no currency.
            if (!await reader.ReadAsync()) return Results.Json(new { Price = 0m, Discount = 0m, Currency = "" });
            // This stub reads the price only from the business partner's price-list row, or from
            // the given list, and always reports a discount of zero. The Service Layer's
            // GetItemPrice also applies special prices and discounts for the partner and the item.
            return Results.Json(new { Price = reader.IsDBNull(0) ? 0m : System.Convert.ToDecimal(reader.GetValue(0)), Discount = 0m,
                Currency = reader.IsDBNull(1) ? null : reader.GetString(1) });
        }
        catch (PostgresException e) { return Errors.Result(400, -10, e.MessageText); }
    }

    async Task<NpgsqlConnection> OpenAsync(string company)
    {
        var builder = new NpgsqlConnectionStringBuilder(connectionString) { SearchPath = $"\"{company.Replace("\"", "")}\", public" };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync();
        return connection;
    }

    /// <summary>"Items('A1')/Action" → ("Items", "A1", "Action"); "Orders(12)" → ("Orders", "12", null).</summary>
    static (string Name, string? Key, string? Action) Parse(string path)
    {
        var slash = path.IndexOf(")/", StringComparison.Ordinal);
        var action = slash >= 0 ? path[(slash + 2)..] : null;
        var head = slash >= 0 ? path[..(slash + 1)] : path;
        var open = head.IndexOf('(');
        if (open < 0 || !head.EndsWith(')')) return (head, null, action);
        var key = head[(open + 1)..^1];
        if (key.StartsWith('\'') && key.EndsWith('\'') && key.Length >= 2) key = key[1..^1].Replace("''", "'");
        return (head[..open], key, action);
    }

    async Task<IResult> CreateAsync(NpgsqlConnection connection, Entity entity, JsonObject body)
    {
        await using var tx = await connection.BeginTransactionAsync();
        var columns = await ColumnsAsync(connection, entity.Table);
        if (columns.Count == 0) return Errors.Result(404, -1, $"Table {entity.Table} is not in this company.");
        var values = Map(body, entity.Fields, columns, entity.LinesField);
        var keyColumn = columns[entity.KeyColumn];
        if (!values.ContainsKey(keyColumn.Name))
        {
            if (keyColumn.Type is "text" or "character varying" or "character")
                return Errors.Result(400, -5002, $"Field '{entity.KeyField}' is mandatory.");
            values[keyColumn.Name] = await NextAsync(connection, entity.Table, keyColumn.Name);
        }
        var key = values[keyColumn.Name]!;
        // DocNum is set to the new DocEntry here. The Service Layer takes a document's number from
        // the document's numbering series, so DocNum and DocEntry can differ there.
        if (columns.TryGetValue("DocNum", out var docNum) && !values.ContainsKey(docNum.Name)) values[docNum.Name] = key;
        // A document's object type, as SAP writes it on every document.
        if (entity.ObjType != 0 && columns.TryGetValue("ObjType", out var objType)) values.TryAdd(objType.Name, Convert(entity.ObjType, objType));
        Stamp(values, columns, created: true);
        await InsertAsync(connection, entity.Table, values, columns);

        // Only goods receipts and goods issues (Stock other than zero) change on-hand stock and
        // record batches in this stub. In the Service Layer, deliveries, purchase deliveries,
        // returns and stock transfers also move warehouse stock.
        if (entity.LineTable is not null && body[entity.LinesField] is JsonArray lines)
        {
            var lineColumns = await ColumnsAsync(connection, entity.LineTable);
            var fields = new Dictionary<string, string>(LineFields);
            foreach (var field in entity.Fields ?? []) fields.TryAdd(field.Key, field.Value);
            var lineNum = 0;
            foreach (var line in lines.OfType<JsonObject>())
            {
                var lineValues = Map(line, fields, lineColumns, null);
                // The unit price is also the line's price after discount (Price), as SAP sets it when no discount is given.
                if (line["UnitPrice"] is JsonNode unitPrice && lineColumns.TryGetValue("Price", out var price)) lineValues.TryAdd(price.Name, Convert(unitPrice, price));
                lineValues[lineColumns[entity.KeyColumn].Name] = key;
                lineValues[lineColumns["LineNum"].Name] = (int?)line["LineNum"] ?? lineNum;
                if (lineColumns.TryGetValue("VisOrder", out var vis)) lineValues.TryAdd(vis.Name, lineNum);
                Stamp(lineValues, lineColumns, created: true);
                await InsertAsync(connection, entity.LineTable, lineValues, lineColumns);
                lineNum++;
                // A goods receipt puts the line's quantity into its warehouse, a goods issue takes it out; SAP refuses
                // an issue that would leave the warehouse below zero and posts nothing of the document.
                if (entity.Stock != 0 && !await MoveStockAsync(connection, (string?)line["ItemCode"] ?? "", (string?)line["WarehouseCode"] ?? "",
                        entity.Stock * (decimal)(line["Quantity"] ?? 0), (decimal?)line["UnitPrice"]))
                    return Errors.Result(400, -10, $"Quantity falls into negative inventory [{entity.LineTable}.ItemCode][line: {lineNum}]");
                // A sales order commits the line's quantity, a purchase order puts it on order, in the warehouse and in total.
                if (entity.Commits is not null)
                    await CommitAsync(connection, entity.Commits, (string?)line["ItemCode"] ?? "", (string?)line["WarehouseCode"] ?? "", (decimal)(line["Quantity"] ?? 0));
                if (entity.Stock != 0 && line["BatchNumbers"] is JsonArray batches)
                    await LogBatchesAsync(connection, entity, key, System.Convert.ToInt32(lineValues[lineColumns["LineNum"].Name]), line, batches);
            }
        }
        await tx.CommitAsync();

        // The 201 answer here is the request body echoed back with the key and DocNum added. The
        // Service Layer answers a create with the whole stored entity, including the values it
        // filled in and the document lines.
        var answer = body.DeepClone().AsObject();
        answer[entity.KeyField] = JsonValue.Create(key);
        if (entity.KeyField == "DocEntry") answer["DocNum"] = JsonValue.Create(values.GetValueOrDefault(docNum?.Name ?? "DocNum") ?? key);
        return Results.Json(answer, statusCode: 201);
    }

    async Task<IResult> UpdateAsync(NpgsqlConnection connection, Entity entity, string key, JsonObject body)
    {
        var columns = await ColumnsAsync(connection, entity.Table);
        // Arrays and nested objects, the document lines among them, are skipped on update. The
        // lines stay as they were, unlike the Service Layer, where a PATCH carrying DocumentLines
        // changes or adds lines.
        var values = Map(body, entity.Fields, columns, entity.LinesField);
        values.Remove(columns[entity.KeyColumn].Name);
        Stamp(values, columns, created: false);
        if (values.Count == 0) return Results.NoContent();
        await using var command = new NpgsqlCommand { Connection = connection };
        var sets = values.Select((v, i) =>
        {
            command.Parameters.Add(Parameter($"p{i}", v.Value, columns[v.Key]));
            return $"\"{v.Key}\" = @p{i}";
        });
        command.CommandText = $"UPDATE \"{entity.Table}\" SET {string.Join(", ", sets)} WHERE \"{columns[entity.KeyColumn].Name}\" = @key";
        command.Parameters.Add(Parameter("key", Convert(key, columns[entity.KeyColumn]), columns[entity.KeyColumn]));
        return await command.ExecuteNonQueryAsync() == 0 ? NotFound() : Results.NoContent();
    }

    async Task<IResult> DeleteAsync(NpgsqlConnection connection, Entity entity, string key)
    {
        var columns = await ColumnsAsync(connection, entity.Table);
        var keyColumn = columns[entity.KeyColumn];
        if (entity.LineTable is not null)
            await ExecuteAsync(connection, $"DELETE FROM \"{entity.LineTable}\" WHERE \"{keyColumn.Name}\" = @key", Parameter("key", Convert(key, keyColumn), keyColumn));
        var count = await ExecuteAsync(connection, $"DELETE FROM \"{entity.Table}\" WHERE \"{keyColumn.Name}\" = @key", Parameter("key", Convert(key, keyColumn), keyColumn));
        return count == 0 ? NotFound() : Results.NoContent();
    }

    async Task<IResult> SetAsync(NpgsqlConnection connection, Entity entity, string key, string column, string value)
    {
        var columns = await ColumnsAsync(connection, entity.Table);
        if (!columns.TryGetValue(column, out var target)) return Errors.Result(400, -1, $"{entity.Table} has no {column}.");
        var keyColumn = columns[entity.KeyColumn];
        // Close and Cancel only write the one flag. Cancel leaves DocStatus open, and neither
        // action gives back the committed or ordered quantities that CommitAsync added. In the
        // Service Layer, canceling a document also closes it, and both actions release those
        // quantities.
        var count = await ExecuteAsync(connection, $"UPDATE \"{entity.Table}\" SET \"{target.Name}\" = @value WHERE \"{keyColumn.Name}\" = @key",
            Parameter("value", value, target), Parameter("key", Convert(key, keyColumn), keyColumn));
        return count == 0 ? NotFound() : Results.NoContent();
    }

    async Task<IResult> ReadAsync(NpgsqlConnection connection, Entity entity, string key)
    {
        var columns = await ColumnsAsync(connection, entity.Table);
        var keyColumn = columns[entity.KeyColumn];
        await using var command = new NpgsqlCommand($"SELECT * FROM \"{entity.Table}\" WHERE \"{keyColumn.Name}\" = @key", connection);
        command.Parameters.Add(Parameter("key", Convert(key, keyColumn), keyColumn));
        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return NotFound();
        // A read returns only the header row. Columns that are not in the entity's Fields keep the
        // table's column names, and no document lines are attached. The Service Layer answers with
        // its own property names and includes the document's lines.
        var names = (entity.Fields ?? []).ToDictionary(f => f.Value, f => f.Key, StringComparer.OrdinalIgnoreCase);
        var row = new Dictionary<string, object?>();
        for (var i = 0; i < reader.FieldCount; i++)
            row[names.GetValueOrDefault(reader.GetName(i), reader.GetName(i))] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        row[entity.KeyField] = row.GetValueOrDefault(keyColumn.Name);
        return Results.Json(row);
    }

    static IResult NotFound() => Errors.Result(404, -2028, "No matching records found (ODBC -2028)");

    /// <summary>The body's fields as column values: the entity's own names first, then a column of the same name.</summary>
    static Dictionary<string, object?> Map(JsonObject body, Dictionary<string, string>? fields, Dictionary<string, Column> columns, string? linesField)
    {
        var values = new Dictionary<string, object?>();
        foreach (var (field, node) in body)
        {
            if (field == linesField || node is JsonArray or JsonObject) continue;
            var name = fields?.GetValueOrDefault(field) ?? DocumentFields.GetValueOrDefault(field) ?? field;
            if (!columns.TryGetValue(name, out var column) && !columns.TryGetValue(field, out column)) continue;
            values[column.Name] = Convert(node, column);
        }
        return values;
    }

    /// <summary>Create and update dates, and the open status of a new document, as the Service Layer sets them.</summary>
    static void Stamp(Dictionary<string, object?> values, Dictionary<string, Column> columns, bool created)
    {
        var today = DateTime.Today;
        if (columns.TryGetValue("UpdateDate", out var update)) values.TryAdd(update.Name, Convert(today, update));
        if (!created) return;
        if (columns.TryGetValue("CreateDate", out var create)) values.TryAdd(create.Name, Convert(today, create));
        if (columns.TryGetValue("DocStatus", out var status)) values.TryAdd(status.Name, "O");
        if (columns.TryGetValue("CANCELED", out var canceled)) values.TryAdd(canceled.Name, "N");
        if (columns.TryGetValue("Confirmed", out var confirmed)) values.TryAdd(confirmed.Name, "Y");
        // A new item or business partner is active (Valid tYES, Frozen tNO), and a new item is an inventory, sales and
        // purchase item of type itItems, as the Service Layer makes them.
        if (columns.TryGetValue("validFor", out var valid)) values.TryAdd(valid.Name, "Y");
        if (columns.TryGetValue("ItemType", out var itemType)) values.TryAdd(itemType.Name, "I");
        if (columns.TryGetValue("frozenFor", out var frozen)) values.TryAdd(frozen.Name, "N");
        foreach (var flag in new[] { "InvntItem", "SellItem", "PrchseItem" })
            if (columns.TryGetValue(flag, out var itemFlag)) values.TryAdd(itemFlag.Name, "Y");
        if (columns.TryGetValue("DocDate", out var docDate)) values.TryAdd(docDate.Name, Convert(today, docDate));
        // A new document line is open for its whole quantity, in its own unit and in the inventory unit (one per unit here).
        if (columns.TryGetValue("LineStatus", out var lineStatus)) values.TryAdd(lineStatus.Name, "O");
        if (columns.TryGetValue("NumPerMsr", out var perUnit)) values.TryAdd(perUnit.Name, Convert(1, perUnit));
        foreach (var open in new[] { "OpenQty", "OpenCreQty", "OpenInvQty" })
            if (columns.TryGetValue(open, out var openQty) && columns.TryGetValue("Quantity", out var ordered) && values.TryGetValue(ordered.Name, out var quantity))
                values.TryAdd(openQty.Name, quantity);
        // What the Service Layer fills itself: every other column that can't be empty gets its type's blank value.
        foreach (var column in columns.Values.Where(c => !c.Nullable && !c.HasDefault && !values.ContainsKey(c.Name)))
            values[column.Name] = Blank(column);
    }

    static object Blank(Column column) => column.Type switch
    {
        "integer" or "smallint" or "bigint" or "numeric" or "real" or "double precision" => Convert(0, column)!,
        "boolean" => false,
        "date" or "timestamp without time zone" or "timestamp with time zone" => DateTime.Today,
        _ => "",
    };

    static object? Convert(object? value, Column column)
    {
        if (value is JsonNode node)
            value = node.GetValueKind() switch
            {
                JsonValueKind.String => (string?)node,
                JsonValueKind.Number => decimal.Parse(node.ToJsonString(), CultureInfo.InvariantCulture),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null,
            };
        if (value is string s && EnumValues.TryGetValue(s, out var stored)) value = stored;
        if (value is null) return null;
        return column.Type switch
        {
            "integer" => System.Convert.ToInt32(Number(value), CultureInfo.InvariantCulture),
            "smallint" => System.Convert.ToInt16(Number(value), CultureInfo.InvariantCulture),
            "bigint" => System.Convert.ToInt64(Number(value), CultureInfo.InvariantCulture),
            "numeric" => System.Convert.ToDecimal(Number(value), CultureInfo.InvariantCulture),
            "real" or "double precision" => System.Convert.ToDouble(Number(value), CultureInfo.InvariantCulture),
            "boolean" => value is bool b ? b : value is "Y" or "1" or "true",
            "date" or "timestamp without time zone" or "timestamp with time zone" =>
                value is DateTime d ? d : DateTime.Parse(value.ToString()!, CultureInfo.InvariantCulture),
            _ => value switch
            {
                bool b => b ? "Y" : "N",
                decimal m => m.ToString(CultureInfo.InvariantCulture),
                DateTime d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                _ => value.ToString(),
            },
        };
    }

    static object Number(object value) => value is bool b ? (b ? 1 : 0) : value;

    static NpgsqlParameter Parameter(string name, object? value, Column column) => new(name, value ?? DBNull.Value)
    {
        NpgsqlDbType = column.Type switch
        {
            "integer" => NpgsqlDbType.Integer, "smallint" => NpgsqlDbType.Smallint, "bigint" => NpgsqlDbType.Bigint,
            "numeric" => NpgsqlDbType.Numeric, "real" => NpgsqlDbType.Real, "double precision" => NpgsqlDbType.Double,
            "boolean" => NpgsqlDbType.Boolean, "date" => NpgsqlDbType.Date,
            "timestamp without time zone" => NpgsqlDbType.Timestamp, "timestamp with time zone" => NpgsqlDbType.TimestampTz,
            _ => NpgsqlDbType.Varchar,
        },
    };

    static async Task InsertAsync(NpgsqlConnection connection, string table, Dictionary<string, object?> values, Dictionary<string, Column> columns)
    {
        await using var command = new NpgsqlCommand { Connection = connection };
        var names = new List<string>();
        foreach (var (name, value) in values)
        {
            command.Parameters.Add(Parameter($"p{names.Count}", value, columns[name]));
            names.Add(name);
        }
        command.CommandText = $"INSERT INTO \"{table}\" ({string.Join(", ", names.Select(n => $"\"{n}\""))}) " +
                              $"VALUES ({string.Join(", ", names.Select((_, i) => $"@p{i}"))})";
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Changes the item's stock in the warehouse (OITW) and in total (OITM), and on a receipt with a price the item's
    /// moving average price (OITM.AvgPrice); false when the stock would fall below zero.
    /// </summary>
    static async Task<bool> MoveStockAsync(NpgsqlConnection connection, string item, string warehouse, decimal quantity, decimal? price = null)
    {
        await using var command = new NpgsqlCommand(
            "INSERT INTO \"OITW\" (\"ItemCode\", \"WhsCode\", \"OnHand\") VALUES (@item, @whs, @qty) " +
            "ON CONFLICT (\"ItemCode\", \"WhsCode\") DO UPDATE SET \"OnHand\" = COALESCE(\"OITW\".\"OnHand\", 0) + @qty RETURNING \"OnHand\"", connection);
        command.Parameters.AddWithValue("item", item);
        command.Parameters.AddWithValue("whs", warehouse);
        command.Parameters.AddWithValue("qty", quantity);
        if ((decimal)(await command.ExecuteScalarAsync())! < 0) return false;
        await ExecuteAsync(connection, "UPDATE \"OITM\" SET \"OnHand\" = COALESCE(\"OnHand\", 0) + @qty, \"AvgPrice\" = CASE WHEN @price IS NULL OR @qty <= 0 "
            + "THEN \"AvgPrice\" ELSE (COALESCE(\"OnHand\", 0) * COALESCE(\"AvgPrice\", 0) + @qty * @price) / (COALESCE(\"OnHand\", 0) + @qty) END WHERE \"ItemCode\" = @item",
            new NpgsqlParameter("qty", quantity), new NpgsqlParameter("item", item),
            new NpgsqlParameter("price", NpgsqlDbType.Numeric) { Value = (object?)price ?? DBNull.Value });
        return true;
    }

    /// <summary>Adds to the item's committed (IsCommited) or ordered (OnOrder) quantity in the warehouse (OITW) and in total (OITM).</summary>
    static async Task CommitAsync(NpgsqlConnection connection, string column, string item, string warehouse, decimal quantity)
    {
        await ExecuteAsync(connection, $"INSERT INTO \"OITW\" (\"ItemCode\", \"WhsCode\", \"{column}\") VALUES (@item, @whs, @qty) " +
            $"ON CONFLICT (\"ItemCode\", \"WhsCode\") DO UPDATE SET \"{column}\" = COALESCE(\"OITW\".\"{column}\", 0) + @qty",
            new NpgsqlParameter("item", item), new NpgsqlParameter("whs", warehouse), new NpgsqlParameter("qty", quantity));
        await ExecuteAsync(connection, $"UPDATE \"OITM\" SET \"{column}\" = COALESCE(\"{column}\", 0) + @qty WHERE \"ItemCode\" = @item",
            new NpgsqlParameter("qty", quantity), new NpgsqlParameter("item", item));
    }

    /// <summary>
    /// The batches of an inventory document line, as SAP records them: the batch (OBTN, its system number counted per
    /// item) and the line's inventory log (OITL) with a quantity per batch (ITL1), positive in, negative out.
    /// </summary>
    static async Task LogBatchesAsync(NpgsqlConnection connection, Entity entity, object docEntry, int lineNum, JsonObject line, JsonArray batches)
    {
        var item = (string?)line["ItemCode"] ?? "";
        var logEntry = await NextAsync(connection, "OITL", "LogEntry");
        await ExecuteAsync(connection, "INSERT INTO \"OITL\" (\"LogEntry\", \"ItemCode\", \"DocType\", \"DocEntry\", \"DocLine\", \"DocNum\", \"DocDate\", \"LocCode\") "
            + "VALUES (@log, @item, @type, @doc, @line, @doc, @date, @whs)", new NpgsqlParameter("log", logEntry), new NpgsqlParameter("item", item),
            new NpgsqlParameter("type", entity.ObjType), new NpgsqlParameter("doc", System.Convert.ToInt32(docEntry)), new NpgsqlParameter("line", lineNum),
            new NpgsqlParameter("date", DateTime.Today), new NpgsqlParameter("whs", (string?)line["WarehouseCode"] ?? ""));
        foreach (var batch in batches.OfType<JsonObject>())
        {
            var number = (string?)batch["BatchNumber"] ?? "";
            await using var find = new NpgsqlCommand("SELECT \"SysNumber\" FROM \"OBTN\" WHERE \"ItemCode\" = @item AND \"DistNumber\" = @number", connection);
            find.Parameters.AddWithValue("item", item);
            find.Parameters.AddWithValue("number", number);
            var sysNumber = await find.ExecuteScalarAsync();
            if (sysNumber is null)
            {
                await using var next = new NpgsqlCommand("SELECT COALESCE(MAX(\"SysNumber\"), 0) + 1 FROM \"OBTN\" WHERE \"ItemCode\" = @item", connection);
                next.Parameters.AddWithValue("item", item);
                sysNumber = await next.ExecuteScalarAsync();
                await ExecuteAsync(connection, "INSERT INTO \"OBTN\" (\"ItemCode\", \"SysNumber\", \"DistNumber\", \"InDate\") VALUES (@item, @sys, @number, @date)",
                    new NpgsqlParameter("item", item), new NpgsqlParameter("sys", sysNumber), new NpgsqlParameter("number", number), new NpgsqlParameter("date", DateTime.Today));
            }
            await ExecuteAsync(connection, "INSERT INTO \"ITL1\" (\"LogEntry\", \"ItemCode\", \"SysNumber\", \"Quantity\") VALUES (@log, @item, @sys, @qty)",
                new NpgsqlParameter("log", logEntry), new NpgsqlParameter("item", item), new NpgsqlParameter("sys", sysNumber),
                new NpgsqlParameter("qty", entity.Stock * (decimal)(batch["Quantity"] ?? 0)));
        }
    }

    /// <summary>The next free key; a lock held to the end of the caller's transaction keeps two posts from taking the same one.</summary>
    static async Task<object> NextAsync(NpgsqlConnection connection, string table, string column)
    {
        await ExecuteAsync(connection, "SELECT pg_advisory_xact_lock(hashtext(current_schema() || '.' || @table))", new NpgsqlParameter("table", table));
        await using var command = new NpgsqlCommand($"SELECT COALESCE(MAX(\"{column}\"), 0) + 1 FROM \"{table}\"", connection);
        return (await command.ExecuteScalarAsync())!;
    }

    static async Task<int> ExecuteAsync(NpgsqlConnection connection, string sql, params NpgsqlParameter[] parameters)
    {
        await using var command = new NpgsqlCommand(sql, connection);
        command.Parameters.AddRange(parameters);
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>The table's columns in the company's schema, looked up by name regardless of case.</summary>
    static async Task<Dictionary<string, Column>> ColumnsAsync(NpgsqlConnection connection, string table)
    {
        await using var command = new NpgsqlCommand(
            "SELECT column_name, data_type, is_nullable = 'YES', column_default IS NOT NULL OR is_identity = 'YES', character_maximum_length " +
            "FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @table", connection);
        command.Parameters.AddWithValue("table", table);
        var columns = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            columns[reader.GetString(0)] = new Column(reader.GetString(0), reader.GetString(1), reader.GetBoolean(2), reader.GetBoolean(3),
                reader.IsDBNull(4) ? null : reader.GetInt32(4));
        return columns;
    }
}

/// <summary>Error bodies in the Service Layer's shape: { "error": { "code": n, "message": { "lang", "value" } } }.</summary>
static class Errors
{
    public static IResult Result(int status, int code, string message) =>
        Results.Json(new { error = new { code, message = new { lang = "en-us", value = message } } }, statusCode: status);

    public static IResult Session() => Result(401, 301, "Invalid session or session already timeout.");
}
