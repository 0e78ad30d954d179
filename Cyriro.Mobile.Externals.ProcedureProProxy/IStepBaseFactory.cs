using System;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using AudioInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Audio.AudioInputStep;
using BarcodeInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Barcode.BarcodeInputStep;
using ChecklistInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist.ChecklistInputStep;
using DateTimeInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.DateTime.DateTimeInputStep;
using FormStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep.FormStep;
using NumericInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric.NumericInputStep;
using SelectionInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection.SelectionInputStep;
using SignatureInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Signature.SignatureInputStep;
using TextInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput.TextInputStep;
using AnnotationInputStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Annotation.AnnotationInputStep;
using ApprovalStep = Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Approval.ApprovalStep;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
}
