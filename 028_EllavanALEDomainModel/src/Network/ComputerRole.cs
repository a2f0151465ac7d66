using System;

namespace Ellavan.ALE.DomainModel.Network
{
    /// <summary>
    /// Roles of a computer. An examiner runs on a computer that has every bit of one of its roles,
    /// so the combined roles match the examiners of each of their parts.
    /// </summary>
    [Flags]
    public enum ComputerRole
    {
        Workstation = 0x1,

        Server = 0x2,

        ServerOS = 0x4,

        Controller = 0x8,

        PDC = 0x10,

        Domain = 0x20,

        Exchange = 0x40,

        SQL = 0x80,

        CA = 0x100,

        Phone = 0x200,

        TsRemoteDesktopServer = 0x400,

        TsRemoteDesktopGateway = 0x800,

        NetworkScanner = 0x1000,

        /// <summary>
        /// A domain computer whose kind is not known: examined as a workstation or a server.
        /// </summary>
        Computer = Workstation | Server,

        MemberServer = Server | ServerOS,

        DomainController = ServerOS | Controller | Domain
    }
}
