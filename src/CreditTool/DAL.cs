using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using NORSATIX.Isor.CreditAnalysis.DAL;

namespace NORSATIX.Isor.CreditTool.DAL
{
    /// <summary>The credit tool's own facts about a document and a partner.</summary>
    public class CreditToolEntities : IsorContext
    {
        public DbSet<BasicInfo> BasicInfos { get; set; }
        public DbSet<ZadZakVyr> ZadZakVyrs { get; set; }
        public DbSet<UcetniData> UcetniDatas { get; set; }
    }

    /// <summary>Whether the credit-tool document's client is in a group of connected clients, and which.</summary>
    public class BasicInfo
    {
        [Key]
        public long IdBasicInfo { get; set; }
        public long IdDocument { get; set; }
        public bool? Isgcc { get; set; }
        public long? Gcc { get; set; }
    }

    /// <summary>Whether the credit-tool document's client produces to order ("Y").</summary>
    public class ZadZakVyr
    {
        [Key]
        public long IdZadZakVyr { get; set; }
        public long IdDocument { get; set; }
        public string ZakazovaVyroba { get; set; }
    }

    /// <summary>An accounting period of a partner, of a kind and year.</summary>
    public class UcetniData
    {
        [Key]
        public long IdUcetniData { get; set; }
        public long IdPartner { get; set; }
        public string Kind { get; set; }
        public int Year { get; set; }
        public DateTime? MimemexSeasonFrom { get; set; }
        public DateTime? MimemexSeasonTo { get; set; }
    }

    /// <summary>An answer to a credit-tool question: its text and its comment.</summary>
    public class DetailedInfo
    {
        public string AName { get; set; }
        public string ACommentvalue { get; set; }
    }
}
