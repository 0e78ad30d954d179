/*
 * Every procedure-step view model exposes this contract to views and controllers: identity,
 * display text, captured values and resource ids, approval and validation state, change
 * notification and host capability registration.
 */
using Cyriro.Mobile.Models.Approval;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
	public interface IBaseStepViewModel
    {
		Guid JobInstanceStepId { get; }

		Guid Id { get; }

		string Title { get; }

		string Description { get; }

		string StepType { get; }

		bool HasWarningText { get; }

		string WarningText { get; }

		string AnalyticsStepName { get; }

		string Notes { get; set; }

		string[] Values { get; set; }

		string[] ValueResourceIds { get; set; }

		string[] Assets { get; }

		string ValidationInfoText { get; }

		string WorkflowFolderPath { get; set; }

		Guid? ApprovalId { get; set; }

		IDictionary<string, string> Metadata { get; set; }

		ApprovalStatus? ApprovalStatus { get; set; }

		Guid ChildStepId { get; set; }

		bool ValidationFailed { get; set; }

		bool IsBusy { get; }

		IStepBase Step { get; }

		bool IsChildStep { get; set; }

		/// <summary>
		/// Declared here so that callers holding only the interface can still subscribe to property
		/// changes.
		/// </summary>
		event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This is a plain method because the interface does not extend IDisposable, so a using
		/// statement cannot take an IBaseStepViewModel.
		/// </summary>
		void Dispose();

		bool HasCapability(Type capabilityType);

		void RegisterHostCapability(IHostCapability capabilities);

		void TrimAndSetSingularValue(string value);

		void ClearValues();
	}
}
