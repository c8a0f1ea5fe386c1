/*
 * User account record, built empty or from a NewUser.
 */
using System;

namespace MireVo.Shared.Model
{
    public class User : ModelBase
    {
        public User() { }
        /// <summary>
        /// Copies the user name, password and email, and joins the first and last names with a
        /// space, so "A" and "B" give "A B" and a null name leaves a stray space. Both dates get
        /// local time, and the ID, Guid and flags keep their defaults. A null newUser throws.
        /// </summary>
        public User(NewUser newUser)
        {
            Name = newUser.UserName;
            Password = newUser.Password;
            Email = newUser.Email;
            DisplayName = string.Format("{0} {1}", newUser.FirstName, newUser.LastName);
            CreatedDate = DateTime.Now;
            UpdatedDate = DateTime.Now;
        }

        public int UserID { get; set; }
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public bool Active { get; set; }
        public bool Locked { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
