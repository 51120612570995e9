/*
 * Directives tray view model: actionable and skip flags, time until the next skip, an assigned
 * directive looked up by difficulty and directive data by ID, and refresh, collect or skip calls
 * that report through DirectiveResponse handlers.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

using SBM.WebServices.Data;

namespace Source.Game.UI.OmniMenu
{
	public interface IDirectivesTrayViewModel
	{
		bool IsActionable { get; }
		bool CanSkipDirective { get; }
		int TimeUntilNextSkip { get; }

		AssignedDirectiveData GetAssignedDirective(int difficulty);
		DirectiveData GetDirectiveData(int directiveID);

		void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse);
		void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);
		void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);

	}
}
