/*
 * Enums for store purchases, mail attachments, status popup tabs and trail effects.
 */
using System.Xml.Serialization;

namespace PRIDALIN.DQ2
{
	public enum StorePurchaseType
	{
		Gold,
		Tier1Chest
	}

	public enum MailAttachmentType
	{
		None,
		GuildInvite,
		Rewards,
	}

	public enum PopupPlayerStatusTab
	{
		Status,
		Quests,
		Jobs,
		Events,

		/// <summary>
		/// Count comes after the real tabs, so its value is their number, four.
		/// </summary>
		Count,
	}

	public enum FXTrailType
	{
		None,
		trail_dust,
		trail_shadow
	}
}
