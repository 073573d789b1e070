/*
 * Declares userType, which tells a single user apart from a group.
 */
using System;

namespace EasySocket.Object
{
    public enum userType { User, Group }

}
