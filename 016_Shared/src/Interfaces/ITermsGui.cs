/*
 * Terms GUI contract: events for terms list changes and profile saving, plus a handler shaped like
 * EventHandler<bool>.
 */
using System;
using Shared;

namespace Shared.Interfaces
{
	public interface ITermsGui
	{
		event EventHandler<ActivatedTermsList> ActivatedTermsListChanged;
		event EventHandler SaveCurrentProfile;

		void ReadToolTipsChanged(object sender, bool readToolTips);
	}
}
