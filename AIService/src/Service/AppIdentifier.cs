/*
 * Defines two enums: application identifiers and user roles, with roles ordered from regular user
 * to administrator.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using AIService.Models;
using System.Data.SQLite;
using static System.Collections.Specialized.BitVector32;


namespace AIService.Service
{
    public enum AppIdentifier
    {
        KTE,
        KTO,
        KTW
    }

    /// <summary>
    /// Without explicit values, members are numbered from zero, so RegularUser is 0 and
    /// Administrator is 2, and reordering them changes these values.
    /// </summary>
    public enum RoleType
    {
        RegularUser,
        SubscriberUser,
        Administrator
    }
}
