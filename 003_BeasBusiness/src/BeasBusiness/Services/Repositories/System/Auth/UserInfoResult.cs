using System.Text.Json.Serialization;

namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Resultado da consulta de dados do usuário autenticado e de seu colaborador vinculado.
/// </summary>
public class UserInfoResult
{
    /// <summary>
    /// Código do usuário (campo INTERNAL_K).
    /// </summary>
    public string UserCode { get; set; } = string.Empty;

    /// <summary>
    /// Login do usuário (campo USER_CODE).
    /// </summary>
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// ID interno do colaborador vinculado ao usuário. Null se nenhum colaborador estiver vinculado.
    /// </summary>
    public int? EmployeeId { get; set; }

    /// <summary>
    /// Nome completo do colaborador vinculado. Null se nenhum colaborador estiver vinculado.
    /// </summary>
    public string? EmployeeName { get; set; }

    /// <summary>
    /// Caminho da imagem do colaborador vinculado. Null se não houver imagem ou colaborador não vinculado.
    /// </summary>
    public string? EmployeePicture { get; set; }
}
