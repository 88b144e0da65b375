/*
 * Row type for a SQLite table of downloaded avatar records, with value equality over its content.
 * Equality, hashing and both operators compare the two link strings, the file path and the two
 * long timestamps, but leave out the auto-increment Id, so a newly built instance can equal a row
 * read back from the table.
 */
using System;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class AvatarDataToStore
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The unique index named AvSelf allows at most one row per AvatarSelfLink value, so
        /// inserting a second row with the same link is rejected by the database.
        /// </summary>
        [MaxLength(255), Indexed("AvSelf", 1, Unique = true)]
        public string AvatarSelfLink { get; set; }
        [MaxLength(255)]
        public string UserSelfLink { get; set; }
        [MaxLength(255)]
        public string AvatarFilePath { get; set; }
        public long LastModifiedDate { get; set; }

        public long DateDownloadedUtc { get; set; }


        public static bool operator ==(AvatarDataToStore left, AvatarDataToStore right)
        {
            // Static object.Equals returns true when both sides are null and false when only one
            // is; otherwise it calls the override below.
            return Equals(left, right);
        }

        public static bool operator !=(AvatarDataToStore left, AvatarDataToStore right)
        {
            return !Equals(left, right);
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring an exact type match means an instance of a subclass never equals a base
            // instance, even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AvatarDataToStore)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply-by-397 steps wrap on overflow; with all three
                // strings null and both longs 0, every step yields 0.
                int hashCode = AvatarSelfLink != null ? AvatarSelfLink.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (UserSelfLink != null ? UserSelfLink.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AvatarFilePath != null ? AvatarFilePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LastModifiedDate.GetHashCode();
                hashCode = (hashCode * 397) ^ DateDownloadedUtc.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"{AvatarSelfLink}, {UserSelfLink}, {AvatarFilePath}, {LastModifiedDate}, {DateDownloadedUtc}";
        }

        protected bool Equals(AvatarDataToStore other)
        {
            return string.Equals(AvatarSelfLink, other.AvatarSelfLink) && string.Equals(UserSelfLink, other.UserSelfLink) && string.Equals(AvatarFilePath, other.AvatarFilePath) && LastModifiedDate == other.LastModifiedDate && DateDownloadedUtc == other.DateDownloadedUtc;
        }
    }
}
