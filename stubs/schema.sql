-- Part of the SQL Server stand-in (see README): the ERP's tables that the site's queries read,
-- in PostgreSQL, with only the columns that they read, typed as the site's readers unbox them;
-- and the helpers that the translated T-SQL calls. SQL Server's case-insensitive collation is
-- not reproduced.

create table SCAMPUS (CODCAMPUS varchar(10), DESCRICAO varchar(100));
create table SPREDIO (CODCOLIGADA smallint, CODFILIAL smallint, CODPREDIO varchar(5), CODCAMPUS varchar(10), NOME varchar(100));
create table SBLOCO (CODCOLIGADA smallint, CODFILIAL smallint, CODPREDIO varchar(5), CODBLOCO varchar(5), DESCRICAO varchar(100));
create table STIPOSALA (CODCOLIGADA smallint, CODTIPOSALA smallint, NOME varchar(100));
create table SSALA (CODCOLIGADA smallint, CODFILIAL smallint, CODPREDIO varchar(5), CODBLOCO varchar(5), CODSALA varchar(10),
  CODTIPOSALA smallint, DESCRICAO varchar(100), PERMITERESERVA varchar(1));

create table STIPORECURSO (CODCOLIGADA smallint, CODTIPORECURSO varchar(10), NOME varchar(100));
create table SBEM (CODCOLIGADA smallint, CODFILIAL smallint, IDBEM int, CODBEM varchar(20), NOME varchar(100),
  CODTIPORECURSO varchar(10), PERMITERESERVA varchar(1));

create table PPESSOA (CODIGO int, NOME varchar(120));
create table GUSUARIO (CODUSUARIO varchar(20), NOME varchar(120));

create table SHORARIO (CODCOLIGADA smallint, CODHOR int, HORAINICIAL varchar(5), HORAFINAL varchar(5));
create table SHORARIOTURMA (CODCOLIGADA smallint, IDHORARIOTURMA int, CODHOR int, CODFILIAL smallint, CODPREDIO varchar(5),
  CODBLOCO varchar(5), CODSALA varchar(10));
create table SDISCIPLINA (CODCOLIGADA smallint, CODDISC varchar(20), NOME varchar(100));
create table STURMADISC (CODCOLIGADA smallint, IDTURMADISC int, CODFILIAL smallint, CODTURMA varchar(20), CODDISC varchar(20),
  CODTIPOCURSO smallint, CODPREDIO varchar(5), CODBLOCO varchar(5), CODSALA varchar(10));
create table STURMADISCGERENCIADA (CODCOLIGADA smallint, IDTURMADISC int, IDTURMADISCGERENCIADA int);
create table STURMADISCCOMPL (CODCOLIGADA smallint, IDTURMADISC int, PROFESSOR_VISITANTE varchar(120));
create table SPLANOAULA (CODCOLIGADA smallint, CODFILIAL smallint, IDTURMADISC int, AULA int, DATA timestamp, IDHORARIOTURMA int,
  CODPREDIO varchar(5), CODBLOCO varchar(5), CODSALA varchar(10));
create table SPROFESSOR (CODCOLIGADA smallint, CODPROF varchar(20), CODPESSOA int);
create table SPROFESSORTURMA (CODCOLIGADA smallint, IDPROFESSORTURMA int, IDTURMADISC int, CODPROF varchar(20), TIPOPROF varchar(1),
  AULASSEMANAISPROF int);
create table SHORARIOPROFESSOR (CODCOLIGADA smallint, IDPROFESSORTURMA int, IDHORARIOTURMA int);
create table SSTATUS (CODCOLIGADA smallint, CODSTATUS smallint, DIINCALUNODISC varchar(1));
create table SMATRICULA (CODCOLIGADA smallint, IDTURMADISC int, CODSTATUS smallint);

create table SATIVIDADEAGENDADA (CODCOLIGADA smallint, IDATIVIDADEAGENDADA int, DESCRICAO varchar(100));
create table SRESERVAINSTALACAO (CODCOLIGADA smallint, IDRESERVAINSTALACAO int, CODFILIAL smallint, CODPREDIO varchar(5),
  CODBLOCO varchar(5), CODSALA varchar(10), IDATIVIDADEAGENDADA int, CODPESSOA int, DATAINICIO timestamp, DATAFIM timestamp,
  RECCREATEDON timestamp, DESCRICAO text);
create table SRESERVARECURSO (CODCOLIGADA smallint, IDRESERVARECURSO int, CODFILIAL smallint, IDBEM int, IDRESERVAINSTALACAO int,
  IDATIVIDADEAGENDADA int, CODPESSOA int, DATAINICIO timestamp, DATAFIM timestamp, RECCREATEDON timestamp, DESCRICAO text);
create table SATIVIDADE (CODCOLIGADA smallint, IDOFERTA int, CODFILIAL smallint, CODPREDIO varchar(5), CODBLOCO varchar(5),
  CODSALA varchar(10), DESCRICAO varchar(200), DTINICIAL timestamp, DTFINAL timestamp, RECCREATEDBY varchar(20), RECCREATEDON timestamp);
create table SHORARIOATIVIDADE (CODCOLIGADA smallint, IDOFERTA int, CODHOR int, DTINICIOATIVIDADE timestamp);

-- convert(T, x, style) for the styles that the queries use; a text argument passes as it is.
create function convert_estilo(valor timestamp, estilo int) returns text language sql immutable as $$
  select to_char(valor, case estilo when 108 then 'HH24:MI:SS' when 112 then 'YYYYMMDD' when 120 then 'YYYY-MM-DD HH24:MI:SS' end)
$$;
create function convert_estilo(valor text, estilo int) returns text language sql immutable as $$ select valor $$;

-- T-SQL's string +: NULL when either side is NULL.
create function concatena(a text, b text) returns text language sql immutable as $$ select a || b $$;
create operator + (leftarg = text, rightarg = text, function = concatena);

create function stuff(texto text, inicio int, tamanho int, insercao text) returns text language sql immutable as $$
  select overlay(texto placing insercao from inicio for tamanho)
$$;
