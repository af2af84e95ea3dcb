/*
 * Checks that a phone joining the room becomes a user with its name and socket ID.
 */
using Xunit;

public class NetworkTests
{
    [Fact]
    public void APhoneJoinsTheGamesRoomAndIsGreetedWithItsUserID()
    {
        string room = World.EnsureRoom();
        using var phone = new Phone();
        string userID = phone.Join(room, "Ana");
        var user = UserManager.Instance.FindUser(userID);
        Assert.Equal("Ana", user.Name);
        Assert.Equal(phone.Id, user.SocketID);
    }
}
