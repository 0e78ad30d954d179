/*
 * Defines the contract shared by every step proxy, plus a validation-kind enum. Each step carries
 * an id and type, display text, asset names, tags, an optional flag, the connection types leading
 * onward, a dynamic URL, and default values.
 */
using System;
using System.Collections.Generic;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
    public enum StepValidationType
    {
        None,
        Email,
        URL
    }

    public interface IStepBase
    {
        Guid StepId { get; }
        string StepType { get; }
        string Title { get; }
        string Description { get; }
        string[] Assets { get; }
        string WarningText { get; }
        string Tags { get; }
        bool IsOptional { get; }

        IList<string> ConnectionTypeList { get; }
        string DynamicUrl { get; }

        string[] GetDefaultValues();
    }
}
