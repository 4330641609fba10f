/*
 * One borrowed hero. It is read from JSON into private fields and exposed through getters. Its
 * timestamp plus the cooldown for its borrow and user types gives the time it can be borrowed
 * again.
 */
using System;
using Newtonsoft.Json;

public class BorrowedUnitData
{
	public enum BorrowType
	{
		None = 0,
		Tower,
	}

	public enum UserType
	{
		None = 0,
		Friend,
		Guildmate,
	}

	[JsonProperty("borrowType")]
	private BorrowType m_TypeOfBorrow = BorrowType.None;

	[JsonProperty("userType")]
	private UserType m_TypeOfUser = UserType.None;

	[JsonProperty("borrowedUserID")]
	private int m_BorrowedUserID;

	[JsonProperty("timestamp")]
	private long m_Timestamp;

	[JsonIgnore]
	public BorrowType TypeOfBorrow
	{
		get { return m_TypeOfBorrow; }
	}

	[JsonIgnore]
	public UserType TypeOfUser
	{
		get { return m_TypeOfUser; }
	}

	[JsonIgnore]
	public int BorrowedUserID
	{
		get { return m_BorrowedUserID; }
	}

	[JsonIgnore]
	public DateTime BorrowedTimestamp
	{
		get { return DBTimeHelper.ConvertToDateTime(m_Timestamp); }
	}

	/// <summary>
	/// Copies only the timestamp; borrow type, user type and user id stay as they are.
	/// </summary>
	public void UpdateTimestamp(BorrowedUnitData other)
	{
		m_Timestamp = other.m_Timestamp;
	}

	// Seconds until this borrow's cooldown is over; 0 once it is.
	public int GetTimeRemaining()
	{
		DateTime available = BorrowedTimestamp + GSUnitBorrowData.GetCooldownAsTimeSpan(m_TypeOfBorrow, m_TypeOfUser);
		double seconds = (available - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds;
		// Partial seconds round up, so 4.2 seconds left reports 5, and the result reaches 0 only
		// once the time has passed.
		return seconds > 0 ? (int)Math.Ceiling(seconds) : 0;
	}
}
