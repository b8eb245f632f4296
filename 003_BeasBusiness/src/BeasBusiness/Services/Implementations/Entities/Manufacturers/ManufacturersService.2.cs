/*
 * Reads manufacturers from the database and writes them through the SAP Service Layer client.
 * Create, update and delete first check the local tables for existence, name uniqueness and item
 * references, and only then send the POST, PATCH or DELETE to SAP. No local entity is written
 * here. Returned DTOs are built from the trimmed input and the code rather than re-read from the
 * database.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Manufacturer;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Manufacturers;

public class ManufacturersService : IManufacturersRepository
{
	private readonly BeasDbContext beasContext;
	private readonly ISapServiceLayerClient sapClient;

	public ManufacturersService(
		BeasDbContext beasContext,
		ISapServiceLayerClient sapClient
	)
	{
		this.beasContext = beasContext;
		this.sapClient = sapClient;
	}

	public async Task<ManufacturerDto?> GetByKeyAsync(int code)
	{
		var manufacturerDB = await beasContext.Manufacturers
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.Code == code);

		// The mapper expression is compiled into a delegate and applied to the single row in
		// memory.
		return manufacturerDB == null ? null : ManufacturerMapper.FromDBToDTO.Compile()(manufacturerDB);
	}

	public async Task<ManufacturerDto> CreateAsync(ManufacturerDto dto)
	{
		// The name is trimmed once so the duplicate check, the SAP payload and the returned DTO
		// all use the same value; a null name throws here.
		var trimmedName = dto.ManufacturerName.Trim();

		// DB uniqueness check before calling SAP
		var duplicateExists = await beasContext.Manufacturers
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.ManufacturerName == trimmedName);

		if (duplicateExists != null)
			throw new InvalidOperationException($"A manufacturer with the name '{trimmedName}' already exists.");

		var response = await sapClient.PostAndReadAsync("Manufacturers", new
		{
			ManufacturerName = trimmedName
		});

		using (response)
		{
			// The code is assigned by SAP and is read from its JSON response before the document
			// is disposed.
			var newCode = response.RootElement.GetProperty("Code").GetInt32();

			return new ManufacturerDto
			{
				Code = newCode,
				ManufacturerName = trimmedName
			};
		}
	}

	public async Task<ManufacturerDto> UpdateAsync(int code, ManufacturerDto dto)
	{
		var exists = await beasContext.Manufacturers
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.Code == code);

		if (exists == null)
			throw new KeyNotFoundException($"Manufacturer with Code '{code}' not found.");

		var trimmedName = dto.ManufacturerName.Trim();

		// DB uniqueness check against any other record before calling SAP
		var duplicateExists = await beasContext.Manufacturers
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.ManufacturerName == trimmedName && x.Code != (short)code);

		if (duplicateExists != null)
			throw new InvalidOperationException($"A manufacturer with the name '{trimmedName}' already exists.");

		await sapClient.PatchAsync($"Manufacturers({code})", new
		{
			ManufacturerName = trimmedName
		});

		return new ManufacturerDto
		{
			Code = code,
			ManufacturerName = trimmedName
		};
	}

	public async Task DeleteAsync(int code)
	{
		// Code -1 is rejected before any database lookup.
		if (code == -1)
			throw new InvalidOperationException("Cannot delete the default manufacturer.");

		var exists = await beasContext.Manufacturers
			.AsNoTracking()
			.FirstOrDefaultAsync(x => x.Code == code);

		if (exists == null)
			throw new KeyNotFoundException($"Manufacturer with Code '{code}' not found.");

		// Items whose FirmCode equals this code block deletion; for example, three such items give
		// the message "referenced by 3 item(s)".
		var referenceCount = await GetItemReferenceCountAsync(code);

		if (referenceCount > 0)
			throw new InvalidOperationException(
				$"Cannot delete manufacturer: it is referenced by {referenceCount} item(s).");

		await sapClient.DeleteAsync($"Manufacturers({code})");
	}

	private async Task<int> GetItemReferenceCountAsync(int code)
	{
		return await beasContext.Items
			.AsNoTracking()
			.CountAsync(x => x.FirmCode == code);
	}
}
