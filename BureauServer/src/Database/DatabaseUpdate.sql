-- Upgrade of a bureau database to the version ServerBLL.CurrentDBVersionDate names. ServerBLL.UpdateDatabaseTables
-- runs it in the bureau database (after DatabaseDefinition.GetUpdateDBSql has put its DECLARE line first) when
-- CheckDBVersion finds an older version; the schema of DatabaseDefinition.xml needs no other change.
UPDATE MiriVia_DBInfo SET Value = '2021-03-30' WHERE Label = 'LatestDBUpdateDate'
