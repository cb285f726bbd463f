// Creates a SIMPLE credit analysis from a few credit-tool answers and prints what the library reads back.
// Needs the database of setup-db.sh (or ISOR_DB); each run makes its own new input rows.
using System;
using Npgsql;
using cz.belletix.db;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.Common;
using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.DAL;

// One connection, opened once, serves every Insert call below. The library calls further down
// build their own connections from the same Dal.ConnectionString.
using var connection = new NpgsqlConnection(Dal.ConnectionString);
connection.Open();
long Insert(string sql, params object[] values)
{
    using var command = new NpgsqlCommand(sql, connection);
    for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i]);
    return Convert.ToInt64(command.ExecuteScalar());
}

// The input that the product's other modules keep: a user, the credit-tool folder with its document,
// the SIMPLE analysis folder and document, and the credit tool's answers.
Insert("INSERT INTO rm_documenttype (code) VALUES ('CREDITTOOL'), ('CREDITANALYSIS') ON CONFLICT DO NOTHING");
// ON CONFLICT DO NOTHING lets a rerun pass over type and state codes that are already present.
// NewDocument looks these codes up, so they must exist before it runs.
Insert("INSERT INTO rm_documentstatetype (code) VALUES ('ACTIVE') ON CONFLICT DO NOTHING");
long userId = Insert("INSERT INTO users (name) VALUES ('Jana Example') RETURNING iduser");
// The credit-tool folder has no analysis process. The SIMPLE folder created next points at it
// through relatedctfolderid and carries a fixed partner id.
long ctFolder = Insert("INSERT INTO mimemexanalysisfolder (analysisprocess) VALUES (NULL) RETURNING idfolder");
long folder = Insert("INSERT INTO mimemexanalysisfolder (analysisprocess, idpartner, relatedctfolderid) VALUES ('SIMPLE', 1, @p0) RETURNING idfolder", ctFolder);
// Finds the type id and the ACTIVE state id by their codes, inserts the document, then links it to
// the folder through rm_docinfolder.
long NewDocument(long inFolder, string type)
{
    long id = Insert(@"INSERT INTO rm_document (iddocumenttype, iddocumentstatetype) SELECT t.iddocumenttype, s.iddocumentstatetype
        FROM rm_documenttype t, rm_documentstatetype s WHERE t.code = @p0 AND s.code = 'ACTIVE' RETURNING iddocument", type);
    Insert("INSERT INTO rm_docinfolder (idfolder, iddocument) VALUES (@p0, @p1)", inFolder, id);
    return id;
}
// The answers belong to the credit-tool document, while the analysis is created for the second
// document.
long ctDocument = NewDocument(ctFolder, "CREDITTOOL");
long document = NewDocument(folder, "CREDITANALYSIS");

// Each Answer call adds a separate questionnaire holding one question with one answer. A single
// SaveChanges then writes all four at once.
using (var questionnaires = NORSATIX.Isor.Dotazniky.Bll.Bll.CreateContext())
{
    void Answer(string type, string code, string text, string comment = null)
    {
        var question = new Question { Code = code };
        question.Answers.Add(new Answer { Name = text, Commentvalue = comment });
        questionnaires.Questionnaires.Add(new Questionnaire { Iddocument = ctDocument, Type = type, Questions = { question } });
    }
    Answer("CTSegmentationAnalyze", "CTLimitGCC", "2000000");
    Answer("CTSegmentationAnalyze", "CTLimitPerClient", "750000");
    Answer("CTKOCriteriaAfter", "RegionalFC", "Ne");
    Answer("CTKOCriteriaAfter", "Equipment", "Ano", "leased machinery");
    questionnaires.SaveChanges();
}

var db = new DBLib(Dal.ConnectionString);
// Only the rating model, pregrading and indebtedness are given; every other field stays null.
var simpleInfo = new AnalysisSimpleInfo { RatingModel = "SME", Pregrading = "4", Indebtedness = 0.35m };
// The returned header id is the key for both reads below.
long headerId = AnalysisEventBll.CreateAnalysis(folder, document, userId, db, db, false, simpleInfo);

Characteristic characteristic = AnalysisBll.GetCharacteristicByHeaderId(headerId);
CutOff cutOff = AnalysisBll.GetCutOffByHeaderId(headerId);
Console.WriteLine($"Analysis {headerId} for document {document}, created by {characteristic.CreatedBy}");
Console.WriteLine($"Limits: GCC {characteristic.LimitGcc}, per client {characteristic.LimitClient}");
Console.WriteLine($"Rating model {characteristic.RatingModel}, pregrading {characteristic.Pregrading}");
Console.WriteLine($"KO: regional FC {cutOff.RegionalFc}, equipment {cutOff.Equipment} ({cutOff.EquipmentNote})");
Console.WriteLine($"Evaluated as simple: {Validation.IsEvaluatedAsSimple(document)}");
