/*
 * Queries users of object type 102 through the IDiscoveryBase given to each class's constructor.
 * UserInfo finds instances whose admin login equals a name. ValidateUser reads one instance's
 * attributes by id into a fault with a code. User and fault are the response shapes. Both request
 * methods return null when the constructor received a null IDiscoveryBase.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class User
    {
        public int id { get; set; }

        public string name { get; set; }
    }

    public class fault
    {
        public int code { get; set; }
    }

    internal class UserInfo
    {
        IDiscoveryBase objDiscoveryBase = null;
        internal UserInfo(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }

        internal WebResponse<Result<List<User>>> GetUserInfo(string userName)
        {
            if (objDiscoveryBase != null)
            {
                // The name is escaped with Uri.EscapeDataString, so "a b&c" is sent as
                // "a%20b%26c". A null name becomes an empty value. The resolver gets the names
                // "insts", "total" and "errorCode" for reading the list.
                return objDiscoveryBase.SendWebRequest<Result<List<User>>>(
                     string.Format("object/102/insts?source=All&attr=_DB_ATTR_ADMIN_LOGIN_&operator=_DB_QUERYOPERATOR_EQUAL_&value={0}", System.Uri.EscapeDataString(userName ?? string.Empty)),
                     WebRequestType.GET, "", new JsonSerializerSettings
                     {
                         ContractResolver = new DynamicChangePropertyName("insts", "total", "errorCode")
                     });
                
            }
            return null;
        }
    }
    internal class ValidateUser
    {
        IDiscoveryBase objDiscoveryBase = null;
        internal ValidateUser(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }

        internal WebResponse<Result<fault>> GetValidUser(int userId)
        {
            if (objDiscoveryBase != null)
            {
                // The user id goes in the path. The response is read into Result<fault> with a
                // resolver built from "fault", "total" and "errorCode", so the caller sees only
                // the returned code.
                return objDiscoveryBase.SendWebRequest<Result<fault>>(
                     string.Format("object/102/inst/{0}/attrs", userId),
                     WebRequestType.GET, "", new JsonSerializerSettings
                     {
                         ContractResolver = new DynamicChangePropertyName("fault", "total", "errorCode")
                     });
            }
            return null;
        }
    }

}
