using System;
using MireVo.Shared.Model;
using Xunit;

namespace Program.Tests
{
    public class ModelApiTests
    {
        [Fact]
        public void UserFromNewUserSerializesCamelCase()
        {
            var user = new User(new NewUser { UserName = "tech", FirstName = "Ann", LastName = "Lee", Email = "a@b.c", Password = "pw" });
            // DisplayName joins the first and last name with one space. ToString gives camelCase
            // JSON in which UserName appears as "name".
            Assert.Equal("Ann Lee", user.DisplayName);
            var json = user.ToString();
            Assert.Contains("\"displayName\":\"Ann Lee\"", json);
            Assert.Contains("\"name\":\"tech\"", json);
        }
    }
}
