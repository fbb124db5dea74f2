/*
 * Form models for login and sign-up, whose data annotations drive the ModelState checks in the
 * account controller.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
namespace Elnolia.Web.Models;
public sealed class LoginViewModel
{
    /// <summary>
    /// IDs must be exactly eight characters, and this is checked on the raw input before the
    /// controller trims it.
    /// </summary>
    [Required,StringLength(8,MinimumLength=8),Display(Name="Elnolia ID")]public string UserCode {get;set;}=""; [Required,DataType(DataType.Password)]public string Password {get;set;}="";
}
public sealed class JoinViewModel
{
    [Required,StringLength(8,MinimumLength=8)]public string SponsorId {get;set;}="";
    [Required,StringLength(100)]public string FullName {get;set;}="";
    [Required,EmailAddress,StringLength(150)]public string Email {get;set;}="";
    [Required,Phone,StringLength(20)]public string Mobile {get;set;}="";
    [Required,MinLength(8),DataType(DataType.Password)]public string Password {get;set;}="";
    /// <summary>
    /// Compare makes validation fail unless this value equals Password.
    /// </summary>
    [Required,Compare(nameof(Password)),DataType(DataType.Password)]public string ConfirmPassword {get;set;}="";
}
