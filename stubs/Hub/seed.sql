-- Stands in for the hub server's data: read at every start of the stand-in (stubs/Hub) into a
-- fresh database. Tables without a schema prefix are the hub's own; tables in schema "app" (an
-- attached file) are the app's data tables, named as the app's models (003_ZalnoTec/src/Model)
-- name them. gerarBancoOsIfl copies schema "app", keeps the requested orders' rows and fills
-- SEG_USUARIO from USUARIO.

------------------------------------------------------------------------------------------------
-- Hub tables
------------------------------------------------------------------------------------------------
CREATE TABLE EMPRESA (
    CD_EMPRESA INTEGER PRIMARY KEY,
    NOM_EMPRESA TEXT NOT NULL,
    REG_KEY_ERP TEXT NOT NULL,          -- registration key handed to the company's devices
    LOGO TEXT NOT NULL DEFAULT ''       -- base64 PNG, or empty
);
CREATE TABLE DISPOSITIVO (
    CD_DISPOSITIVO INTEGER PRIMARY KEY,
    CD_EMPRESA INTEGER NOT NULL REFERENCES EMPRESA,
    SERIAL TEXT NOT NULL,
    NOME TEXT,
    GRUPO TEXT,
    VERSAO_APP TEXT,
    DATA_REGISTRO INTEGER,              -- ticks (UTC)
    UNIQUE (CD_EMPRESA, SERIAL)
);
CREATE TABLE USUARIO (
    CD_USUARIO INTEGER PRIMARY KEY,
    CD_EMPRESA INTEGER NOT NULL REFERENCES EMPRESA,
    DCR_USUARIO TEXT NOT NULL,
    DCR_LOGIN TEXT NOT NULL,
    DCR_SENHA TEXT NOT NULL,            -- CriptografiaAndroid.Criptografa(password)
    DCR_EMAIL TEXT NOT NULL DEFAULT '',
    CD_LANGUAGE TEXT NOT NULL DEFAULT '',
    FLAG_LIDER TEXT NOT NULL DEFAULT 'N',
    FLAG_CONFIG TEXT NOT NULL DEFAULT 'N',
    FLAG_ADD_REMOVE_PARCELA TEXT NOT NULL DEFAULT 'N'
);
CREATE TABLE ORDEM_SERVICO (
    CD_ORDEM_SERVICO INTEGER PRIMARY KEY,
    CD_EMPRESA INTEGER NOT NULL REFERENCES EMPRESA,
    FLAG_ORIGEM_OS TEXT NOT NULL,       -- prefix of the code in OSCode, e.g. I1001
    FLAG_QUALIDADE TEXT NOT NULL,       -- 'S' quality orders, 'N' inventory orders
    DCR_ORDEM_SERVICO TEXT NOT NULL,
    CD_PROGRAM_MEDICAO INTEGER NOT NULL,
    DCR_PROGRAM_MEDICAO TEXT NOT NULL,
    DATA_PREVISTA TEXT NOT NULL,        -- yyyy-MM-dd
    NOM_FORNECEDOR TEXT,
    CD_UNIDADE_GESTAO INTEGER,
    ABREV_UNIDADE_GESTAO TEXT,
    CD_PROCESSO INTEGER,
    ABREV_PROCESSO TEXT,
    MAP_KEY_NORBEBEX TEXT,
    LISTA_UNIDADE_OPERACIONAL TEXT
);
CREATE TABLE VERSAO_APK (
    CD_VERSAO INTEGER PRIMARY KEY,
    PACOTE TEXT NOT NULL,
    CD_EMPRESA INTEGER,                 -- NULL: every company
    DCR_VERSAO TEXT NOT NULL,
    NUM_VERSAO INTEGER NOT NULL,
    ARQUIVO TEXT NOT NULL               -- file name in the packages folder
);
CREATE TABLE BOLETIM (                  -- one row per received DataSet row
    CD_BOLETIM INTEGER PRIMARY KEY AUTOINCREMENT,
    CD_DISPOSITIVO INTEGER NOT NULL,
    CD_EMPRESA INTEGER NOT NULL,
    CD_USUARIO INTEGER,
    UNIDADE_GESTAO TEXT,
    TABELA TEXT NOT NULL,               -- ResultadoXML or ImagemXML
    CD_MEDICAO INTEGER,
    CD_MEDICAO_PARCELA INTEGER,
    CD_CHAVE INTEGER,
    CONTEUDO TEXT NOT NULL,             -- the row as XML
    DATA_RECEBIMENTO INTEGER NOT NULL   -- ticks (UTC)
);

-- A 1x1 PNG logo for company 7; company 9 has none.
INSERT INTO EMPRESA VALUES (7, 'Florestal Modelo', 'RK7-F3A9', 'iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGOQz7YCAAFxAMXg2FLsAAAAAElFTkSuQmCC');
INSERT INTO EMPRESA VALUES (9, 'Reflorestadora Sul', 'RK9-0C21', '');

INSERT INTO DISPOSITIVO (CD_EMPRESA, SERIAL, NOME, GRUPO, VERSAO_APP, DATA_REGISTRO)
VALUES (7, 'demo-tablet_IFL01', 'Tablet demo', 'IFL01', '1', 0);

-- Passwords: joao = 1234, maria = abcd, ana = 5678.
INSERT INTO USUARIO VALUES (1, 7, 'João Silva', 'joao', '4aq/Ke1ssdY=', 'joao@florestal.example', 'pt-BR', 'S', 'S', 'S');
INSERT INTO USUARIO VALUES (2, 7, 'Maria Souza', 'maria', 'rRpA8+wa5AE=', 'maria@florestal.example', '', 'N', 'N', 'N');
INSERT INTO USUARIO VALUES (3, 9, 'Ana Lima', 'ana', 'klI/YwwriDo=', 'ana@reflorestadora.example', 'en-US', 'N', 'N', 'N');

INSERT INTO ORDEM_SERVICO VALUES (1001, 7, 'I', 'N', 'Inventário pré-corte', 11, 'IPC 2026', '2026-03-15', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1001', 'norbebex_analytics_17');
INSERT INTO ORDEM_SERVICO VALUES (1002, 7, 'I', 'N', 'Inventário contínuo', 12, 'IFC 2026', '2026-04-10', 'Equipe Sul', 32, 'UGS', 4, 'INV', 'mk-1002', 'norbebex_analytics_17');
INSERT INTO ORDEM_SERVICO VALUES (1003, 7, 'Q', 'S', 'Auditoria de qualidade', 13, 'QLD 2026', '2026-05-05', 'Equipe Norte', 31, 'UGN', 5, 'QLD', 'mk-1003', 'norbebex_analytics_17');
INSERT INTO ORDEM_SERVICO VALUES (2001, 9, 'I', 'N', 'Inventário anual', 21, 'INV 2026', '2026-06-01', 'Equipe Única', 41, 'UGU', 4, 'INV', 'mk-2001', 'norbebex_analytics_17');

INSERT INTO VERSAO_APK VALUES (1, 'br.com.dratevik.inventario', NULL, '1.0', 1, 'inventario-1.apk');
INSERT INTO VERSAO_APK VALUES (2, 'br.com.dratevik.inventario', 7, '1.1', 2, 'inventario-2.apk');

------------------------------------------------------------------------------------------------
-- App tables (schema "app"): columns as the app's models map them (int INTEGER, string TEXT,
-- decimal/double/float REAL, DateTime ticks).
------------------------------------------------------------------------------------------------
CREATE TABLE app.SPP_MEDICOES (
    CD_MEDICAO INTEGER PRIMARY KEY NOT NULL, CD_MEDICAO_PLANTIO INTEGER, CD_PRESCRICAO INTEGER,
    CD_OBJETIVO_MEDICAO INTEGER, ABREV_OBJETIVO_MEDICAO TEXT, CD_PROGRAM_MEDICAO INTEGER,
    DCR_PROGRAM_MEDICAO TEXT, CD_ORDEM_SERVICO INTEGER, DCR_ORDEM_SERVICO TEXT, CD_PLANTIO INTEGER,
    CD_USO_SOLO INTEGER, ID_REGIAO TEXT, ID_PROJETO TEXT, CD_TALHAO TEXT, NUM_PARCELAS_PREV INTEGER,
    NUM_PARCELAS_REAL INTEGER, DATA_PREV TEXT, FLAG_CUBAGEM TEXT, CD_UNIDADE_GESTAO INTEGER,
    CD_FORNECEDOR INTEGER, FLAG_AUDITORIA TEXT, CD_UNIDADE_OPERACIONAL INTEGER);
CREATE TABLE app.SPP_MEDICOES_PARCELAS (
    CD_MEDICAO_PARCELA INTEGER PRIMARY KEY NOT NULL, CD_MEDICAO INTEGER, CD_MEDICAO_PLANTIO INTEGER,
    CD_PARCELA INTEGER, NRO_PARCELA TEXT, COORD_X TEXT, COORD_Y TEXT, NOM_TIPO_PARCELA TEXT,
    CD_FORMA_PARCELA INTEGER, NOM_FORMA_PARCELA TEXT, FLAG_TIPO_TAMANHO TEXT, CD_TAMANHO_PARCELA INTEGER,
    AREA_PARCELA REAL, QTD_TEMPO_COLETA REAL, FLAG_FINALIZADO TEXT, FLAG_REMEDICAO TEXT,
    FLAG_ACAO_PARCELA TEXT, DCR_RAZAO TEXT);
CREATE TABLE app.SPP_PLANTIOS (
    CD_PLANTIO INTEGER, CD_USO_SOLO INTEGER, CD_TIPO_PLANTIO INTEGER, ID_REGIAO TEXT, ID_PROJETO TEXT,
    CD_TALHAO TEXT, DCR_LOCALIDADE TEXT, NUM_CICLO INTEGER, NUM_ROTACAO INTEGER, VLR_AREA REAL,
    DATA_PLANTIO TEXT, ESPACAMENTO TEXT, MAT_GEN TEXT, REGIME TEXT, ESPECIE TEXT, EST_REG TEXT);
CREATE TABLE app.SPP_OBJETIVOS_MEDICAO (
    CD_OBJETIVO_MEDICAO INTEGER, CD_PROCESSO INTEGER, PROCESSO TEXT, DCR_OBJETIVO_MEDICAO TEXT,
    ABREV_OBJETIVO_MEDICAO TEXT, CD_ITENS_MEDICAO INTEGER, NUM_ITEM_MEDICAO_SEQ INTEGER, CD_NIVEL INTEGER,
    DCR_NIVEL TEXT, FLAG_ORIGEM_ITEM_MEDICAO TEXT, FLAG_NATUREZA TEXT, CD_CHAVE INTEGER, NOM_CHAVE TEXT,
    UNIDADE_MEDIDA TEXT, FLAG_ALTURA TEXT, FLAG_DOMINANTE TEXT, FLAG_CUB_SEC_ALT TEXT,
    FLAG_CUB_ALT_TOTAL TEXT, FLAG_CUB_SEC_DI TEXT, VLR_PADRAO REAL, FLAG_READ_ONLY TEXT, DCR_CHAVE TEXT,
    FLAG_EXCLUSIVO_AUDITORIA TEXT, POS_COLUMN INTEGER, FLAG_TIPO_COORDENADA TEXT,
    FLAG_FOTO_OBRIGATORIA TEXT);
CREATE TABLE app.SPP_OPERACOES (
    CD_ASSOC_PRESC_OPER INTEGER, CD_OPERACAO INTEGER, NOM_OPERACAO TEXT, CD_PRESCRICAO INTEGER,
    CD_OBJETIVO_MEDICAO INTEGER, ABREV_OBJETIVO_MEDICAO TEXT, CD_TAMANHO_PARCELA INTEGER,
    NUM_TAMANHO_PARCELA REAL, FLAG_QUALIDADE TEXT, FLAG_PADRAO TEXT);
-- Filled from USUARIO (the order's company) at download.
CREATE TABLE app.SEG_USUARIO (
    CD_USUARIO INTEGER PRIMARY KEY NOT NULL, DCR_USUARIO TEXT, DCR_LOGIN TEXT, DCR_SENHA TEXT,
    CD_LANGUAGE TEXT, FLAG_LIDER TEXT, FLAG_CONFIG TEXT, FLAG_ADD_REMOVE_PARCELA TEXT);
CREATE TABLE app.Config (Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Nome TEXT, Valor TEXT);
-- Tables the app reads but never creates; shipped empty.
CREATE TABLE app.SPP_FORMA_TAMANHO (
    CD_FORMA_TAMANHO INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, CD_FORMA_PARCELA INTEGER,
    NUM_SEQUENCIA INTEGER, NOM_FORMA_PARCELA TEXT, FLAG_TIPO_TAMANHO TEXT, CD_VARIAVEL INTEGER,
    NOM_VARIAVEL TEXT, CD_TAMANHO_PARCELA INTEGER, NUM_TAMANHO_PARCELA REAL);
CREATE TABLE app.SPP_DOMINANTES_AUDITORIA (
    Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, CD_MEDICAO_PARCELA INTEGER, NUM_FILA INTEGER,
    NUM_ARVORE INTEGER, NUM_FUSTE INTEGER);
CREATE TABLE app.SPP_RESULTADO_ANTERIOR_VAR (
    CD_MEDICAO INTEGER, CD_MEDICAO_PLANTIO INTEGER, CD_PARCELA INTEGER, NUM_FILA INTEGER,
    NUM_ARVORE INTEGER, NUM_FUSTE INTEGER, CD_ITENS_MEDICAO INTEGER, VALOR_RESULTADO REAL,
    OPERADOR_VALIDACAO TEXT, CD_VALIDACAO INTEGER, FLAG_EXCLUSIVO_AUDITORIA TEXT,
    PRIMARY KEY (CD_MEDICAO, CD_MEDICAO_PLANTIO, CD_PARCELA, NUM_FILA, NUM_ARVORE, NUM_FUSTE,
                 CD_ITENS_MEDICAO, CD_VALIDACAO));
CREATE TABLE app.SPP_RESULTADO_ANTERIOR_GC (
    CD_MEDICAO INTEGER, CD_MEDICAO_PLANTIO INTEGER, CD_PARCELA INTEGER, NUM_FILA INTEGER,
    NUM_ARVORE INTEGER, NUM_FUSTE INTEGER, CD_ITENS_MEDICAO INTEGER, CD_CLASSE_GRUPO_ATRIB INTEGER,
    CD_VALIDACAO INTEGER, FLAG_EXCLUSIVO_AUDITORIA TEXT,
    PRIMARY KEY (CD_MEDICAO, CD_MEDICAO_PLANTIO, CD_PARCELA, NUM_FILA, NUM_ARVORE, NUM_FUSTE,
                 CD_ITENS_MEDICAO));
CREATE TABLE app.SPP_ITENS_MED_TOTALIZADOR (
    CD_ITEM_MED_TOTALIZADOR INTEGER PRIMARY KEY NOT NULL, CD_ITENS_MEDICAO INTEGER,
    VLR_ORDEM_CALCULO INTEGER, NOME_TOTALIZADOR TEXT, ID_NOME_FUNCAO TEXT, OPERADOR_CONSTANTE TEXT,
    VLR_CONSTANTE REAL, OPERADOR_TOTALIZADOR TEXT, CD_ITEM_MED_TOTALIZADOR_CALC INTEGER);
CREATE TABLE app.CFG_EMAIL_LOG (CD_USUARIO INTEGER, DCR_EMAIL TEXT, INV TEXT, QLD TEXT);
-- Tables of the research plots, the attribute groups and the rules on the items (functional
-- groups, intensity, limits, class transitions, cubing sections), quality orders and removal motives.
CREATE TABLE app.SPP_EXPERIMENTO_PARCELA (
    CD_MEDICAO_PARCELA INTEGER PRIMARY KEY NOT NULL, CD_MEDICAO INTEGER, CD_MEDICAO_PLANTIO INTEGER,
    CD_PARCELA INTEGER, NOME_BLOCO TEXT, NOME_TRATAMENTO TEXT, NRO_PARCELA TEXT, DESC_PARCELA TEXT,
    CD_EXP_TRATAMENTO INTEGER, SEQ INTEGER, FLAG_SINGLE_TREE TEXT);
CREATE TABLE app.SPP_EXP_TRATAMENTO_DADOS (
    CD_EXP_TRATAMENTO_DADO INTEGER PRIMARY KEY NOT NULL, CD_EXP_TRATAMENTO INTEGER, NOME_VARIAVEL TEXT,
    TXT_VARIAVEL TEXT, VLR_VARIAVEL REAL);
CREATE TABLE app.SPP_GRUPOS_ATRIBUTOS (
    CD_GRUPO_ATRIBUTO INTEGER PRIMARY KEY NOT NULL, CD_GRUPO INTEGER, ID_COLETOR INTEGER,
    NOM_GRUPO_ATRIBUTO TEXT, FLAG_FUSTE TEXT, VLR_NOTA REAL);
CREATE TABLE app.SPP_GRUPOS_FUNCIONAIS (
    CD_ASSOC_GR_FUNCIONAL INTEGER, CD_GRUPO_FUNCIONAL INTEGER, CD_GRUPO_ATRIBUTO INTEGER);
CREATE TABLE app.SPP_ITENS_MED_INTENSIDADE (
    CD_ITENS_MED_INTENSIDADE INTEGER PRIMARY KEY NOT NULL, CD_ITENS_MEDICAO INTEGER, FLAG_ORIGEM TEXT,
    CD_GRUPO_FUNCIONAL INTEGER, CD_GRUPO_ATRIBUTO INTEGER, FLAG_TIPO TEXT, VLR_FATOR REAL,
    FLAG_OBRIGATORIO TEXT, CD_NIVEL INTEGER);
CREATE TABLE app.SPP_LIMITES_VALIDACOES (
    CD_LIMITE_VALIDACAO INTEGER PRIMARY KEY NOT NULL, CD_ITENS_MEDICAO INTEGER, CD_VARIAVEL INTEGER,
    NUM_LIMITE_INF REAL, NUM_LIMITE_SUP REAL, NUM_LIMITE_AVISO_INF REAL, NUM_LIMITE_AVISO_SUP REAL,
    CD_GRUPO_FUNCIONAL INTEGER, CD_OCORRENCIA_CAMPO INTEGER, FLAG_EXCLUSIVO_AUDITORIA TEXT);
CREATE TABLE app.SPP_CLASSIFICACOES (
    CD_CLASSIFICACAO INTEGER, CD_ITENS_MEDICAO INTEGER, ORIGEM TEXT, VALOR_INICIO INTEGER,
    VALOR_FIM INTEGER, FLAG_EXCLUSIVO_AUDITORIA TEXT);
CREATE TABLE app.SPP_CONFIG_SECOES (
    CD_CONFIG_SECAO INTEGER PRIMARY KEY NOT NULL, CD_OBJETIVO_MEDICAO INTEGER, NUM_SEQ INTEGER,
    VLR_ALTURA TEXT, FLAG_RELATIVO TEXT);
CREATE TABLE app.SPP_ORDEM_SERVICO_QUALI (
    CD_ORDEM_SERVICO INTEGER, CD_UNIDADE_GESTAO INTEGER, CD_PROCESSO INTEGER, CD_FORNECEDOR INTEGER,
    NOME_FORNECEDOR TEXT, DCR_ORDEM_SERVICO TEXT, ABREV_UNIDADE_GESTAO TEXT);
CREATE TABLE app.PLA_OPERACAO_PROGRAMADA (
    ID INTEGER, CD_OPERACAO_PROGRAMADA INTEGER, CD_ORDEM_SERVICO INTEGER, CD_OPERACAO INTEGER,
    CD_PROCESSO INTEGER, CD_USO_SOLO INTEGER, CD_UNIDADE_GESTAO INTEGER);
CREATE TABLE app.CFG_REGIAO_PROJETO (CD_REGIAO_PROJETO INTEGER, ID_REGIAO TEXT, ID_PROJETO TEXT);
CREATE TABLE app.SPP_MOTIVOS_ANULACOES (CD_MOTIVO_ANULACAO INTEGER, DCR_MOTIVO_ANULACAO TEXT);
-- The system configuration; CD_ORDEM_SERVICO is the hub's own column: the download keeps a row
-- only for its order.
CREATE TABLE app.SPP_CONFIG_SISTEMA (
    FLAG_MOBILE_ENVIA_EMAIL_BKP TEXT, CD_CONFIG_SISTEMA TEXT, CD_LISTA_VAR_DOMINANTE TEXT,
    CD_LISTA_VAR_ALTURA TEXT, FLAG_TIPO_COORDENADA TEXT, FLAG_MOB_APRESENTACAO_VAR TEXT,
    CD_ORDEM_SERVICO INTEGER);

-- Stands (CD_PLANTIO); 7001 is measured by orders 1001 and 1003.
INSERT INTO app.SPP_PLANTIOS VALUES
 (7001, 3101, 1, 'R1', 'P10', 'T001', 'Fazenda Boa Vista', 1, 1, 25.4, '2019-05-20', '3x2', 'Clone A12', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7002, 3102, 1, 'R1', 'P10', 'T002', 'Fazenda Boa Vista', 1, 1, 18.0, '2020-02-11', '3x2', 'Clone A12', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7003, 3201, 1, 'R2', 'P20', 'T010', 'Fazenda Santa Rita', 2, 1, 32.7, '2018-10-03', '3x3', 'Clone B07', 'Talhadia', 'Eucalyptus urophylla', 'A'),
 (7101, 4101, 1, 'R9', 'P90', 'T100', 'Fazenda Horizonte', 1, 1, 40.0, '2017-08-15', '3x2', 'Semente', 'Alto fuste', 'Pinus taeda', 'A');

-- Objectives x items: a plot-level variable and tree-level variables, all numeric.
-- Columns: objective, process, process name, description, abbreviation, item, seq, level,
-- level name, origin, nature, key, key name, unit, then the flags.
INSERT INTO app.SPP_OBJETIVOS_MEDICAO VALUES
 (501, 4, 'INV', 'Inventário pré-corte', 'IPC', 9001, 1, 2, 'Parcela', 'V', 'N', 30, 'DECLIVIDADE', '%',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Declividade', 'N', 1, 'G', 'N'),
 (501, 4, 'INV', 'Inventário pré-corte', 'IPC', 9002, 2, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 2, 'G', 'N'),
 (501, 4, 'INV', 'Inventário pré-corte', 'IPC', 9003, 3, 1, 'Árvore',  'V', 'N', 14, 'ALTURA',      'm',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Altura total', 'N', 3, 'G', 'N'),
 (502, 4, 'INV', 'Inventário contínuo',  'IFC', 9011, 1, 2, 'Parcela', 'V', 'N', 31, 'SUB_BOSQUE',  '%',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Cobertura do sub-bosque', 'N', 1, 'G', 'N'),
 (502, 4, 'INV', 'Inventário contínuo',  'IFC', 9012, 2, 1, 'Árvore',  'V', 'N', 13, 'CAP',         'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Circunferência à altura do peito', 'N', 2, 'G', 'N'),
 (503, 5, 'QLD', 'Auditoria de inventário', 'AUD', 9021, 1, 1, 'Árvore', 'V', 'N', 12, 'DAP',      'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N'),
 (601, 4, 'INV', 'Inventário anual',     'INA', 9101, 1, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N');

-- Default operation of each objective and prescription (plot size 400 m²).
INSERT INTO app.SPP_OPERACOES VALUES
 (1, 41, 'Inventário 400 m²', 801, 501, 'IPC', 1, 400, 'N', 'S'),
 (2, 42, 'Inventário 400 m²', 802, 502, 'IFC', 1, 400, 'N', 'S'),
 (3, 43, 'Auditoria 400 m²',  803, 503, 'AUD', 1, 400, 'S', 'S'),
 (4, 44, 'Inventário 400 m²', 901, 601, 'INA', 1, 400, 'N', 'S');

-- Measurements: order 1001 has 5001 (3 plots) and 5002 (2 plots), 1002 has 5003 (2 plots),
-- 1003 has 5004 (1 plot), 2001 (company 9) has 5101 (1 plot).
INSERT INTO app.SPP_MEDICOES VALUES
 (5001, 6001, 801, 501, 'IPC', 11, 'IPC 2026', 1001, 'Inventário pré-corte',  7001, 3101, 'R1', 'P10', 'T001', 3, 0, '2026-03-15', 'N', 31, 210, 'N', 17),
 (5002, 6002, 801, 501, 'IPC', 11, 'IPC 2026', 1001, 'Inventário pré-corte',  7002, 3102, 'R1', 'P10', 'T002', 2, 0, '2026-03-20', 'N', 31, 210, 'N', 17),
 (5003, 6003, 802, 502, 'IFC', 12, 'IFC 2026', 1002, 'Inventário contínuo',   7003, 3201, 'R2', 'P20', 'T010', 2, 0, '2026-04-10', 'N', 32, 220, 'N', 17),
 (5004, 6004, 803, 503, 'AUD', 13, 'QLD 2026', 1003, 'Auditoria de qualidade', 7001, 3101, 'R1', 'P10', 'T001', 1, 0, '2026-05-05', 'N', 31, 210, 'N', 17),
 (5101, 6101, 901, 601, 'INA', 21, 'INV 2026', 2001, 'Inventário anual',      7101, 4101, 'R9', 'P90', 'T100', 1, 0, '2026-06-01', 'N', 41, 310, 'N', 17);

-- Plots: plot, measurement, measurement-stand, plot code, number, x, y, type, shape code, shape,
-- size type, size code, area, collection time, finalized, remeasured, action, reason.
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50011, 5001, 6001, 90011, '1', '-47.061200', '-22.906400', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50012, 5001, 6001, 90012, '2', '-47.062100', '-22.907100', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50013, 5001, 6001, 90013, '3', '-47.063000', '-22.907900', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50021, 5002, 6002, 90021, '1', '-47.070500', '-22.911000', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50022, 5002, 6002, 90022, '2', '-47.071300', '-22.911800', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50031, 5003, 6003, 90031, '1', '-48.120400', '-23.450200', 'Permanente', 1, 'Circular', 'F', 1, 400, 0, 'N', 'S', 'I', NULL),
 (50032, 5003, 6003, 90032, '2', '-48.121200', '-23.451000', 'Permanente', 1, 'Circular', 'F', 1, 400, 0, 'N', 'S', 'I', NULL),
 (50041, 5004, 6004, 90041, '1', '-47.061500', '-22.906600', 'Auditoria',  1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (51011, 5101, 6101, 91011, '1', '-50.010000', '-26.200000', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL);

------------------------------------------------------------------------------------------------
-- Plot lists and quality mode: order 1010 (inventory) has a plain measurement with a finished
-- and a remeasured plot (5010), a finished measurement of another stand and inventory type with
-- coordinates in degrees, minutes and seconds (5011), research plots in two blocks (5012) and a
-- stand-level (level 3) measurement (5013).
-- Order 1011 (quality) has research plots (5014) and what a new quality measurement needs: the
-- process's service order, a scheduled operation on the land use of stand 7013 (which the download
-- then carries), and its region.
-- The removal motives are offered when a plot is removed.
------------------------------------------------------------------------------------------------
INSERT INTO ORDEM_SERVICO VALUES (1010, 7, 'I', 'N', 'Inventário de parcelas', 14, 'IPP 2026', '2026-02-20', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1010', 'norbebex_analytics_17');
INSERT INTO ORDEM_SERVICO VALUES (1011, 7, 'Q', 'S', 'Auditoria de parcelas', 15, 'QLD 2026', '2026-05-20', 'Equipe Norte', 31, 'UGN', 5, 'QLD', 'mk-1011', 'norbebex_analytics_17');
INSERT INTO app.SPP_PLANTIOS VALUES
 (7010, 3110, 1, 'R3', 'P30', 'T010', 'Fazenda Ipê', 1, 1, 21.0, '2019-09-10', '3x2', 'Clone A12', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7011, 3111, 1, 'R3', 'P31', 'T011', 'Fazenda Ipê', 1, 1, 16.5, '2020-03-02', '3x2', 'Clone B07', 'Alto fuste', 'Eucalyptus urophylla', 'A'),
 (7012, 3112, 1, 'R3', 'P31', 'T012', 'Fazenda Ipê', 1, 1, 12.0, '2021-01-15', '3x3', 'Clone B07', 'Alto fuste', 'Eucalyptus urophylla', 'A'),
 (7013, 3113, 1, 'R3', 'P31', 'T013', 'Fazenda Ipê', 1, 1, 14.0, '2021-01-20', '3x3', 'Clone B07', 'Alto fuste', 'Eucalyptus urophylla', 'A');
INSERT INTO app.SPP_OBJETIVOS_MEDICAO VALUES
 (510, 4, 'INV', 'Inventário de parcelas', 'IPP', 9200, 1, 2, 'Parcela', 'V', 'N', 30, 'DECLIVIDADE', '%',    'N', 'N', 'N', 'N', 'N', 0, 'N', 'Declividade', 'N', 1, 'G', 'N'),
 (510, 4, 'INV', 'Inventário de parcelas', 'IPP', 9201, 2, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm',   'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 2, 'G', 'N'),
 (511, 4, 'INV', 'Inventário final',       'IFI', 9210, 1, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm',   'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'M', 'N'),
 (512, 4, 'INV', 'Inventário de talhão',   'ITA', 9220, 1, 3, 'Talhão',  'V', 'N', 32, 'IDADE',       'anos', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Idade do talhão', 'N', 1, 'G', 'N'),
 (513, 5, 'QLD', 'Auditoria de parcelas',  'AUP', 9230, 1, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm',   'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N');
INSERT INTO app.SPP_OPERACOES VALUES (100, 100, 'Auditoria de parcelas', 100, 513, 'AUP', 1, 400, 'S', 'S');
INSERT INTO app.SPP_MEDICOES VALUES
 (5010, 6010, 100, 510, 'IPP', 14, 'IPP 2026', 1010, 'Inventário de parcelas', 7010, 3110, 'R3', 'P30', 'T010', 3, 1, '2026-02-20', 'N', 31, 210, 'N', 17),
 (5011, 6011, 100, 511, 'IFI', 14, 'IPP 2026', 1010, 'Inventário de parcelas', 7011, 3111, 'R3', 'P31', 'T011', 1, 1, '2026-02-21', 'N', 31, 210, 'N', 17),
 (5012, 6012, 100, 510, 'IPP', 14, 'IPP 2026', 1010, 'Inventário de parcelas', 7011, 3111, 'R3', 'P31', 'T011', 3, 1, '2026-02-22', 'N', 31, 210, 'N', 17),
 (5013, 6013, 100, 512, 'ITA', 14, 'IPP 2026', 1010, 'Inventário de parcelas', 7010, 3110, 'R3', 'P30', 'T010', 1, 0, '2026-02-23', 'N', 31, 210, 'N', 17),
 (5014, 6014, 100, 513, 'AUP', 15, 'QLD 2026', 1011, 'Auditoria de parcelas', 7012, 3112, 'R3', 'P31', 'T012', 1, 0, '2026-05-20', 'N', 31, 210, 'N', 17);
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50100, 5010, 6010, 90100, '1', '-47.100100', '-22.950100', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50101, 5010, 6010, 90101, '2', '-47.100900', '-22.950800', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'S', 'N', 'I', NULL),
 (50102, 5010, 6010, 90102, '3', '-47.101700', '-22.951500', 'Permanente', 1, 'Circular', 'F', 1, 400, 0, 'N', 'S', 'I', NULL),
 (50110, 5011, 6011, 90110, '1', '-47.110200', '-22.960300', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'S', 'N', 'I', NULL),
 (50120, 5012, 6012, 90120, '1', '-47.111000', '-22.961000', 'Experimental', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50121, 5012, 6012, 90121, '2', '-47.111800', '-22.961700', 'Experimental', 1, 'Circular', 'F', 1, 400, 0, 'S', 'N', 'I', NULL),
 (50122, 5012, 6012, 90122, '3', '-47.112600', '-22.962400', 'Experimental', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL),
 (50130, 5013, 6013, 90130, 'NIVEL 3', '-47.100500', '-22.950500', 'Talhão', 1, 'NIVEL 3', 'F', 1, 0, 0, 'N', 'N', 'I', NULL),
 (50140, 5014, 6014, 90140, '1', '-47.120100', '-22.970100', 'Experimental', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL);
INSERT INTO app.SPP_EXPERIMENTO_PARCELA VALUES
 (50120, 5012, 6012, 90120, 'B1', 'Testemunha', '101', 'Sem adubação', 100, 1, 'N'),
 (50121, 5012, 6012, 90121, 'B1', 'Adubado',    '102', 'Adubação NPK', 101, 2, 'N'),
 (50122, 5012, 6012, 90122, 'B2', 'Testemunha', '201', 'Sem adubação', 100, 3, 'N'),
 (50140, 5014, 6014, 90140, 'B1', 'Testemunha', '101', 'Sem adubação', 100, 1, 'N');
INSERT INTO app.SPP_ORDEM_SERVICO_QUALI VALUES (1011, 31, 5, 210, 'Equipe Norte', 'Auditoria de parcelas', 'UGN');
INSERT INTO app.PLA_OPERACAO_PROGRAMADA VALUES (100, 100, 1011, 100, 5, 3113, 31);
INSERT INTO app.CFG_REGIAO_PROJETO VALUES (100, 'R1', 'P10'), (101, 'R3', 'P31');
INSERT INTO app.SPP_MOTIVOS_ANULACOES VALUES (100, 'Parcela inacessível'), (101, 'Área cortada');

------------------------------------------------------------------------------------------------
-- Recording variables, the results list, validation and cubing: order 1020 (stand R3-P30-T020 with
-- attribute items, limits, intensity rules and previous results; stand R3-P30-T021 with the
-- neural-network rule and a mandatory photo) and order 1021 (cubing of R3-P30-T022).
------------------------------------------------------------------------------------------------
INSERT INTO ORDEM_SERVICO VALUES (1020, 7, 'I', 'N', 'Inventário com atributos', 220, 'IAT 2026', '2026-07-01', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1020', 'norbebex_analytics_17');
INSERT INTO ORDEM_SERVICO VALUES (1021, 7, 'I', 'N', 'Cubagem rigorosa', 221, 'CUB 2026', '2026-07-10', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1021', 'norbebex_analytics_17');
INSERT INTO app.SPP_PLANTIOS VALUES
 (7020, 3120, 1, 'R3', 'P30', 'T020', 'Fazenda Três Rios', 1, 1, 20.0, '2019-09-01', '3x2', 'Clone C03', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7021, 3121, 1, 'R3', 'P30', 'T021', 'Fazenda Três Rios', 1, 1, 21.0, '2019-09-01', '3x2', 'Clone C03', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7022, 3122, 1, 'R3', 'P30', 'T022', 'Fazenda Três Rios', 1, 1, 22.0, '2019-09-01', '3x2', 'Clone C03', 'Alto fuste', 'Eucalyptus grandis', 'A');
-- 520: a plot radius skipped through SPP_FORMA_TAMANHO, a plot variable, quality as buttons (group
-- 200), health as a picker (group 201), DAP (the dominant variable) and ALTURA, asked only where an
-- intensity rule's attribute was recorded on the tree. 522: neural network, photo required.
-- 521: cubing, with the total height and the section height and diameter (level 5).
INSERT INTO app.SPP_OBJETIVOS_MEDICAO VALUES
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9300, 1, 2, 'Parcela', 'V', 'N', 230, 'RAIO',        'm',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Raio da parcela', 'N', 1, 'G', 'N'),
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9301, 2, 2, 'Parcela', 'V', 'N', 231, 'DECLIVIDADE', '%',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Declividade', 'N', 2, 'G', 'N'),
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9302, 3, 1, 'Árvore',  'G', 'B', 200, 'QUALIDADE',   NULL, 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Qualidade do fuste', 'N', 3, 'G', 'N'),
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9303, 4, 1, 'Árvore',  'G', 'N', 201, 'SANIDADE',    NULL, 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Sanidade', 'N', 4, 'G', 'N'),
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9304, 5, 1, 'Árvore',  'V', 'N', 232, 'DAP',         'cm', 'N', 'S', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 5, 'G', 'N'),
 (520, 4, 'INV', 'Inventário com atributos', 'IAT', 9305, 6, 1, 'Árvore',  'V', 'N', 233, 'ALTURA',      'm',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Altura total', 'N', 6, 'G', 'N'),
 (522, 4, 'INV', 'Inventário redes neurais', 'IRN', 9320, 1, 1, 'Árvore', 'G', 'B', 200, 'QUALIDADE',   NULL, 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Qualidade do fuste', 'N', 1, 'G', 'S'),
 (522, 4, 'INV', 'Inventário redes neurais', 'IRN', 9321, 2, 1, 'Árvore', 'V', 'N', 232, 'DAP',         'cm', 'N', 'S', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 2, 'G', 'S'),
 (522, 4, 'INV', 'Inventário redes neurais', 'IRN', 9322, 3, 1, 'Árvore', 'V', 'N', 233, 'ALTURA',      'm',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Altura total', 'N', 3, 'G', 'S'),
 (521, 4, 'INV', 'Cubagem rigorosa', 'CUB', 9310, 1, 1, 'Árvore', 'V', 'N', 232, 'DAP',   'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N'),
 (521, 4, 'INV', 'Cubagem rigorosa', 'CUB', 9311, 2, 1, 'Árvore', 'V', 'N', 235, 'HT',    'm',  'S', 'N', 'N', 'S', 'N', 0, 'N', 'Altura total', 'N', 2, 'G', 'N'),
 (521, 4, 'INV', 'Cubagem rigorosa', 'CUB', 9312, 3, 5, 'Seção',  'V', 'N', 236, 'HSEC',  'm',  'S', 'N', 'S', 'N', 'N', 0, 'N', 'Altura da seção', 'N', 3, 'G', 'N'),
 (521, 4, 'INV', 'Cubagem rigorosa', 'CUB', 9313, 4, 5, 'Seção',  'V', 'N', 237, 'DSEC',  'cm', 'N', 'N', 'N', 'N', 'S', 0, 'N', 'Diâmetro da seção', 'N', 4, 'G', 'N');
INSERT INTO app.SPP_OPERACOES VALUES
 (220, 220, 'Inventário 400 m²', 220, 520, 'IAT', 220, 400, 'N', 'S'),
 (221, 221, 'Cubagem',           221, 521, 'CUB', 221, 400, 'N', 'S'),
 (222, 222, 'Inventário 400 m²', 222, 522, 'IRN', 220, 400, 'N', 'S');
INSERT INTO app.SPP_MEDICOES VALUES
 (5020, 6020, 220, 520, 'IAT', 220, 'IAT 2026', 1020, 'Inventário com atributos', 7020, 3120, 'R3', 'P30', 'T020', 2, 0, '2026-07-01', 'N', 31, 210, 'N', 17),
 (5021, 6021, 222, 522, 'IRN', 220, 'IAT 2026', 1020, 'Inventário redes neurais', 7021, 3121, 'R3', 'P30', 'T021', 1, 0, '2026-07-01', 'N', 31, 210, 'N', 17),
 (5022, 6022, 221, 521, 'CUB', 221, 'CUB 2026', 1021, 'Cubagem rigorosa',         7022, 3122, 'R3', 'P30', 'T022', 1, 0, '2026-07-10', 'S', 31, 210, 'N', 17);
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50200, 5020, 6020, 90200, '1', '-47.081200', '-22.926400', 'Temporária', 1, 'Circular', 'F', 220, 400, 0, 'N', 'N', 'I', NULL),
 (50201, 5020, 6020, 90201, '2', '-47.082100', '-22.927100', 'Permanente', 1, 'Circular', 'F', 220, 400, 0, 'N', 'S', 'I', NULL),
 (50210, 5021, 6021, 90210, '1', '-47.083000', '-22.927900', 'Temporária', 1, 'Circular', 'F', 220, 400, 0, 'N', 'N', 'I', NULL),
 (50220, 5022, 6022, 90220, '1', '-47.084000', '-22.928900', 'Cubagem',    1, 'Circular', 'F', 221, 400, 0, 'N', 'N', 'I', NULL);
INSERT INTO app.SPP_FORMA_TAMANHO VALUES (200, 1, 2, 'Circular', 'F', 230, 'Raio', 220, 400);
-- Attributes (key, group, collector code, name, forked stem): a forked stem adds a stem to the tree.
INSERT INTO app.SPP_GRUPOS_ATRIBUTOS VALUES
 (200, 200, 10, 'Normal', 'N', 0), (201, 200, 11, 'Bifurcada', 'S', 0), (202, 200, 12, 'Quebrada', 'N', 0),
 (210, 201, 20, 'Sadia', 'N', 0), (211, 201, 21, 'Doente', 'N', 0), (212, 201, 22, 'Morta', 'N', 0);
-- Functional groups: 200 = broken trees, 201 = healthy trees.
INSERT INTO app.SPP_GRUPOS_FUNCIONAIS VALUES (200, 200, 202), (201, 201, 210);
-- ALTURA: on the dominant trees among the normal ones (one per 200 m²), and mandatory on broken
-- trees (at least 1); on 522, the neural network's trees among the normal ones.
INSERT INTO app.SPP_ITENS_MED_INTENSIDADE VALUES
 (200, 9305, 'G', NULL, 200, 'H', 200, 'N', 1),
 (201, 9305, 'F', 200, NULL, 'F', 1, 'S', 1),
 (202, 9322, 'G', NULL, 200, 'N', 100, 'N', 1);
-- DAP: refused at or below 5 and at or above 50, confirmed below 10 and above 40.
INSERT INTO app.SPP_LIMITES_VALIDACOES VALUES (200, 9304, 232, 5, 50, 10, 40, 200, NULL, 'N');
-- Previous measurement of tree 1 on plot 2: DAP 30 (a smaller one asks), normal and healthy (a
-- change of class with no transition rule is noted).
INSERT INTO app.SPP_RESULTADO_ANTERIOR_VAR VALUES (5020, 6020, 90201, 1, 1, 1, 9304, 30, '>', 1, 'N');
INSERT INTO app.SPP_RESULTADO_ANTERIOR_GC VALUES (5020, 6020, 90201, 1, 1, 1, 9303, 210, 0, 'N'),
 (5020, 6020, 90201, 1, 1, 1, 9302, 200, 0, 'N');
INSERT INTO app.SPP_CLASSIFICACOES VALUES (200, 9303, 'F', 201, 201, 'N');
-- Cubing sections: the first at 1 m, then at 50% and 100% of the total height.
INSERT INTO app.SPP_CONFIG_SECOES VALUES (200, 521, 1, '1', 'N'), (201, 521, 2, '50', 'S'), (202, 521, 3, '100', 'S');

------------------------------------------------------------------------------------------------
-- The plot tools of the variables screen (order 1030): plot area by size type (free, fixed,
-- circular, agrosilvopastoral), height items and the stem chart of a cubing measurement, and
-- an objective that asks for a photo.
------------------------------------------------------------------------------------------------
INSERT INTO ORDEM_SERVICO VALUES (1030, 7, 'I', 'N', 'Ferramentas da parcela', 330, 'FER 2026', '2026-07-01', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1030', 'norbebex_analytics_17');
INSERT INTO app.SPP_PLANTIOS VALUES
 (7030, 3130, 1, 'R3', 'P30', 'T030', 'Fazenda Três Barras', 1, 1, 12.5, '2021-04-10', '3x2', 'Clone C03', 'Alto fuste', 'Eucalyptus grandis', 'A'),
 (7031, 3131, 1, 'R3', 'P30', 'T031', 'Fazenda Três Barras', 1, 1, 9.8, '2016-09-22', '3x2', 'Clone C03', 'Alto fuste', 'Eucalyptus grandis', 'A');
-- 530 asks for a photo and has a height item; 531 is a cubing objective (level 5: sections).
INSERT INTO app.SPP_OBJETIVOS_MEDICAO VALUES
 (530, 4, 'INV', 'Inventário com foto', 'FER', 9400, 1, 2, 'Parcela', 'V', 'N', 30, 'DECLIVIDADE', '%',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Declividade', 'N', 1, 'G', 'S'),
 (530, 4, 'INV', 'Inventário com foto', 'FER', 9401, 2, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 2, 'G', 'S'),
 (530, 4, 'INV', 'Inventário com foto', 'FER', 9402, 3, 1, 'Árvore',  'V', 'N', 14, 'ALTURA',      'm',  'S', 'N', 'N', 'N', 'N', 0, 'N', 'Altura total', 'N', 3, 'G', 'S'),
 (531, 4, 'INV', 'Cubagem rigorosa',    'CUB', 9410, 1, 1, 'Árvore',  'V', 'N', 12, 'DAP',         'cm', 'N', 'S', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N'),
 (531, 4, 'INV', 'Cubagem rigorosa',    'CUB', 9411, 2, 1, 'Árvore',  'V', 'N', 14, 'ALTURA',      'm',  'N', 'N', 'N', 'S', 'N', 0, 'N', 'Altura total', 'N', 2, 'G', 'N'),
 (531, 4, 'INV', 'Cubagem rigorosa',    'CUB', 9412, 3, 5, 'Seção',   'V', 'N', 342, 'ALT_SECAO',  'm',  'N', 'N', 'S', 'N', 'N', 0, 'N', 'Altura da seção', 'N', 3, 'G', 'N'),
 (531, 4, 'INV', 'Cubagem rigorosa',    'CUB', 9413, 4, 5, 'Seção',   'V', 'N', 343, 'DIAM_SECAO', 'cm', 'N', 'N', 'N', 'N', 'S', 0, 'N', 'Diâmetro da seção', 'N', 4, 'G', 'N');
-- The fixed plot sizes of prescription 330 (400 m² is the default) and the cubing operation.
INSERT INTO app.SPP_OPERACOES VALUES
 (300, 330, 'Parcela fixa 400 m²', 330, 530, 'FER', 330, 400, 'N', 'S'),
 (301, 331, 'Parcela fixa 600 m²', 330, 530, 'FER', 331, 600, 'N', 'N'),
 (302, 332, 'Cubagem',             331, 531, 'CUB', 332, 0,   'N', 'S');
INSERT INTO app.SPP_MEDICOES VALUES
 (5030, 6030, 330, 530, 'FER', 330, 'FER 2026', 1030, 'Ferramentas da parcela', 7030, 3130, 'R3', 'P30', 'T030', 4, 0, '2026-07-01', 'N', 31, 210, 'N', 17),
 (5031, 6031, 331, 531, 'CUB', 330, 'FER 2026', 1030, 'Ferramentas da parcela', 7031, 3131, 'R3', 'P30', 'T031', 1, 0, '2026-07-02', 'S', 31, 210, 'N', 17);
-- One plot per size type: free area (L), fixed (F), circular radius (R), agrosilvopastoral (C).
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50300, 5030, 6030, 90300, '1', '-47.100000', '-22.950000', 'Temporária', 300, 'Livre',    'L', 0,   0,   0, 'N', 'N', 'I', NULL),
 (50301, 5030, 6030, 90301, '2', '-47.100800', '-22.950700', 'Temporária', 1,   'Circular', 'F', 330, 400, 0, 'N', 'N', 'I', NULL),
 (50302, 5030, 6030, 90302, '3', '-47.101600', '-22.951400', 'Temporária', 301, 'Circular', 'R', 0,   0,   0, 'N', 'N', 'I', NULL),
 (50303, 5030, 6030, 90303, '4', '-47.102400', '-22.952100', 'Temporária', 302, 'Agrossilvipastoril', 'C', 0, 0, 0, 'N', 'N', 'I', NULL),
 (50310, 5031, 6031, 90310, '1', '-47.110000', '-22.960000', 'Cubagem',    1,   'Circular', 'F', 332, 0,   0, 'N', 'N', 'I', NULL);
-- The variables the area tools store: area, radius, length (8) and width (9).
INSERT INTO app.SPP_FORMA_TAMANHO VALUES
 (300, 300, 1, 'Livre',              'L', 340, 'ÁREA',        0, 0),
 (301, 301, 1, 'Circular',           'R', 341, 'RAIO',        0, 0),
 (302, 302, 1, 'Agrossilvipastoril', 'C', 8,   'COMPRIMENTO', 0, 0),
 (303, 302, 2, 'Agrossilvipastoril', 'C', 9,   'LARGURA',     0, 0);
-- Section heights of the cubing objective: 0.3 m, 1.3 m, then half the total height.
INSERT INTO app.SPP_CONFIG_SECOES VALUES (300, 531, 1, '0.3', 'N'), (301, 531, 2, '1.3', 'N'), (302, 531, 3, '50', 'S');

------------------------------------------------------------------------------------------------
-- Research plots (order 1040): measurement 5040 of stand 7040 has four experiment plots in two
-- blocks. Plots 1-3 are single-tree (one tree each, collected on one screen in block, treatment
-- and sequence order); plot 4 is not. The objective's tree items: DAP with limits (refused at or
-- beyond 5/80, confirmed between 5-10 and 60-80), the health attribute (codes 1 and 12) and the
-- height, asked (and then mandatory) only on a healthy tree.
------------------------------------------------------------------------------------------------
INSERT INTO ORDEM_SERVICO VALUES (1040, 7, 'I', 'N', 'Experimento clonal', 14, 'EXP 2026', '2026-07-01', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1040', 'norbebex_analytics_17');
INSERT INTO app.SPP_PLANTIOS VALUES
 (7040, 3140, 1, 'R1', 'P11', 'T040', 'Fazenda Experimental', 1, 1, 2.0, '2023-01-10', '3x2', 'Clone E01', 'Alto fuste', 'Eucalyptus grandis', 'A');
INSERT INTO app.SPP_OBJETIVOS_MEDICAO VALUES
 (540, 4, 'INV', 'Experimento clonal', 'EXP', 9500, 1, 1, 'Árvore', 'V', 'N', 12, 'DAP',      'cm', 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Diâmetro à altura do peito', 'N', 1, 'G', 'N'),
 (540, 4, 'INV', 'Experimento clonal', 'EXP', 9501, 2, 1, 'Árvore', 'G', 'N', 40, 'SANIDADE', NULL, 'N', 'N', 'N', 'N', 'N', 0, 'N', 'Sanidade da árvore', 'N', 2, 'G', 'N'),
 (540, 4, 'INV', 'Experimento clonal', 'EXP', 9502, 3, 1, 'Árvore', 'V', 'N', 14, 'ALTURA',   'm',  'N', 'N', 'N', 'N', 'N', 0, 'N', 'Altura total', 'N', 3, 'G', 'N');
INSERT INTO app.SPP_MEDICOES VALUES
 (5040, 6040, 840, 540, 'EXP', 14, 'EXP 2026', 1040, 'Experimento clonal', 7040, 3140, 'R1', 'P11', 'T040', 4, 0, '2026-07-01', 'N', 31, 210, 'N', 17);
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50401, 5040, 6040, 90401, '1', '-47.081000', '-22.921000', 'Experimental', 1, 'Circular', 'F', 1, 6, 0, 'N', 'N', 'I', NULL),
 (50402, 5040, 6040, 90402, '2', '-47.081100', '-22.921100', 'Experimental', 1, 'Circular', 'F', 1, 6, 0, 'N', 'N', 'I', NULL),
 (50403, 5040, 6040, 90403, '3', '-47.081200', '-22.921200', 'Experimental', 1, 'Circular', 'F', 1, 6, 0, 'N', 'N', 'I', NULL),
 (50404, 5040, 6040, 90404, '4', '-47.081300', '-22.921300', 'Experimental', 1, 'Circular', 'F', 1, 6, 0, 'N', 'N', 'I', NULL);
INSERT INTO app.SPP_EXPERIMENTO_PARCELA (CD_MEDICAO_PARCELA, CD_MEDICAO, CD_MEDICAO_PLANTIO, CD_PARCELA, NOME_BLOCO, NOME_TRATAMENTO, NRO_PARCELA, DESC_PARCELA, CD_EXP_TRATAMENTO, SEQ, FLAG_SINGLE_TREE) VALUES
 (401, 5040, 6040, 90401, 'B1', 'T1', '101', NULL, 401, 1, 'S'),
 (402, 5040, 6040, 90402, 'B1', 'T2', '102', NULL, 402, 2, 'S'),
 (403, 5040, 6040, 90403, 'B2', 'T1', '201', NULL, 401, 1, 'S'),
 (404, 5040, 6040, 90404, 'B2', 'T2', '202', NULL, 402, 2, 'N');
INSERT INTO app.SPP_EXP_TRATAMENTO_DADOS (CD_EXP_TRATAMENTO_DADO, CD_EXP_TRATAMENTO, NOME_VARIAVEL, TXT_VARIAVEL, VLR_VARIAVEL) VALUES
 (401, 401, 'Adubo', NULL, 120), (402, 402, 'Adubo', NULL, 240), (403, 402, 'Irrigação', 'Gotejo', 0);
INSERT INTO app.SPP_GRUPOS_ATRIBUTOS (CD_GRUPO_ATRIBUTO, CD_GRUPO, ID_COLETOR, NOM_GRUPO_ATRIBUTO, FLAG_FUSTE, VLR_NOTA) VALUES
 (401, 40, 1, 'Sadia', 'N', 1), (402, 40, 12, 'Quebrada', 'N', 0);
INSERT INTO app.SPP_GRUPOS_FUNCIONAIS (CD_ASSOC_GR_FUNCIONAL, CD_GRUPO_FUNCIONAL, CD_GRUPO_ATRIBUTO) VALUES (401, 401, 401);
INSERT INTO app.SPP_LIMITES_VALIDACOES (CD_LIMITE_VALIDACAO, CD_ITENS_MEDICAO, CD_VARIAVEL, NUM_LIMITE_INF, NUM_LIMITE_SUP, NUM_LIMITE_AVISO_INF, NUM_LIMITE_AVISO_SUP, CD_GRUPO_FUNCIONAL, CD_OCORRENCIA_CAMPO, FLAG_EXCLUSIVO_AUDITORIA) VALUES
 (401, 9500, 12, 5, 80, 10, 60, 401, 5, 'N');
INSERT INTO app.SPP_ITENS_MED_INTENSIDADE (CD_ITENS_MED_INTENSIDADE, CD_ITENS_MEDICAO, FLAG_ORIGEM, CD_GRUPO_FUNCIONAL, CD_GRUPO_ATRIBUTO, FLAG_TIPO, VLR_FATOR, FLAG_OBRIGATORIO, CD_NIVEL) VALUES
 (401, 9502, 'G', 0, 401, 'F', 100, 'S', 1);

------------------------------------------------------------------------------------------------
-- The send's log e-mail: order 1060 (company 7, objective 501) with one measurement and one plot,
-- and the system configuration that turns the e-mail on. CD_ORDEM_SERVICO is the hub's own
-- column there: the download keeps the row only for that order.
------------------------------------------------------------------------------------------------
INSERT INTO ORDEM_SERVICO VALUES (1060, 7, 'I', 'N', 'Inventário com log por e-mail', 11, 'IPC 2026', '2026-03-25', 'Equipe Norte', 31, 'UGN', 4, 'INV', 'mk-1060', 'norbebex_analytics_17');
INSERT INTO app.SPP_PLANTIOS VALUES
 (7060, 3160, 1, 'R1', 'P10', 'T060', 'Fazenda Boa Vista', 1, 1, 12.5, '2019-06-10', '3x2', 'Clone A12', 'Alto fuste', 'Eucalyptus grandis', 'A');
INSERT INTO app.SPP_MEDICOES VALUES
 (5060, 6060, 801, 501, 'IPC', 11, 'IPC 2026', 1060, 'Inventário com log por e-mail', 7060, 3160, 'R1', 'P10', 'T060', 1, 0, '2026-03-25', 'N', 31, 210, 'N', 17);
INSERT INTO app.SPP_MEDICOES_PARCELAS VALUES
 (50600, 5060, 6060, 90600, '1', '-47.065000', '-22.909000', 'Temporária', 1, 'Circular', 'F', 1, 400, 0, 'N', 'N', 'I', NULL);
INSERT INTO app.SPP_CONFIG_SISTEMA (CD_CONFIG_SISTEMA, FLAG_MOBILE_ENVIA_EMAIL_BKP, CD_ORDEM_SERVICO) VALUES ('600', 'S', 1060);
