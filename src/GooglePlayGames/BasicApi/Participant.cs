namespace GooglePlayGames.BasicApi
{
	using GooglePlayGames.BasicApi.Multiplayer;

	/// <summary>
	/// Encryption routine for serialized data.
	/// First parameter is true if it is an encrypt, false if it is a decrypt.
	/// Second parameter is the data to be encrypted.
	/// Return value is the encrypted input.
	/// May be null.  If null, no encryption/decryption is performed.
	/// </summary>
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);

	/// <summary>
	/// Invitation received delegate.  If shouldAutoAccept is true,
	/// the invitation is already being accepted and this is just
	/// a notification.
	/// </summary>
	public delegate void InvitationReceivedDelegate(
		Invitation invitation, bool shouldAutoAccept);
}
